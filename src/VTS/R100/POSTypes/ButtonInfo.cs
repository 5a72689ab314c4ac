using System;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// A button of a message dialog; its code is the dialog's result when it is clicked.
    /// </summary>
    public class ButtonInfo
    {
        private string label_;
        private string code_;

        public ButtonInfo(string label, string code)
        {
            label_ = label;
            code_ = code;
        }

        public string Label
        {
            get { return label_; }
        }

        public string Code
        {
            get { return code_; }
        }

        public override string ToString()
        {
            return string.Format("[Label='{0}', Code='{1}']", label_, code_);
        }
    }
}
