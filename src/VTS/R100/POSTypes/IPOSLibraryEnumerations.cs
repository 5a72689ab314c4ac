/*
 * Defines enumerations for input field kinds, icons, receipt kinds, table cell styles and text
 * alignment.
 */
namespace Galsabex.Payments.VTS.R100.POSTypes
{
    public enum InputFieldType
    {
        Date, Numeric, Password, Text
    }

    public enum IconType
    {
        None, Cross, Exclamation, Information, Question, Tick
    }

    public enum ReceiptType 
    { 
        /// <summary>
        /// Unspecified is first, so it is the default ReceiptType value.
        /// </summary>
        Unspecified, Customer, Merchant, SignatureSlip
    }

    public enum TableCellStyle 
    {
        Alternate, Inverse, Negative, Normal, Positive
    }

    public enum TextAlignment 
    { 
        AlignCenter, AlignLeft, AlignRight
    }
}
