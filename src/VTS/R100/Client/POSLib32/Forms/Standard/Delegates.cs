/*
 * Callbacks for dialog controls: a button code ending the dialog, a validity flag enabling OK, and
 * field revalidation.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard
{
    internal delegate void ButtonClickDelegate(string buttonCode);
    internal delegate void ValidationDelegate(bool valid);

    internal delegate void InputValidationDelegate();
}
