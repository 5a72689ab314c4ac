/*
 * Two outcomes; OK is the enum's default value, 0.
 */
namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
    public enum ResultCode
    {
        OK,
        FAILED
    }
}
