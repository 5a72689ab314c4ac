/*
 * Lists request outcomes; OK, being 0, is the enum's default value.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
	public enum RequestResult
	{
		OK,
		NoConnection,
		GeneralFailure
	}
}
