/*
 * Mutable result holder: a code string plus an ArrayList of entered values, with a ToString that
 * joins the values for logging.
 */
using System;
using System.Collections;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// The result of a dialog: the result code ("#OK", a button's code, "#ABORTED", ...) and the
    /// entered data as strings.
    /// </summary>
    public class POSDialogResult
    {
        private string resultCode_;
        /// <summary>
        /// The parameterless form starts with an empty list, but the other constructor and the
        /// setter can replace it with null.
        /// </summary>
        private ArrayList resultData_ = new ArrayList();

        public POSDialogResult()
        {
        }

        public POSDialogResult(string resultCode, ArrayList resultData)
        {
            resultCode_ = resultCode;
            resultData_ = resultData;
        }

        public string ResultCode
        {
            get { return resultCode_; }
            set { resultCode_ = value; }
        }

        public ArrayList ResultData
        {
            get { return resultData_; }
            set { resultData_ = value; }
        }

        public override string ToString()
        {
            string data = "(";
            // Null data prints as (). Any element that is not a string makes
            // ToArray(typeof(string)) throw InvalidCastException. For example, code "#OK" with
            // data "1234" and "5" gives [Code='#OK', Data='(1234,5)'].
            if (resultData_ != null)
                data += string.Join(",", (string[])resultData_.ToArray(typeof(string)));
            data += ")";
            return string.Format("[Code='{0}', Data='{1}']", resultCode_, data);
        }
    }
}
