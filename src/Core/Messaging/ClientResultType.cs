/*
 * Outcome of a client request: Ok, or the stage that failed.
 */
namespace Galsabex.Payments.Core.Messaging
{
	public enum ClientResultType
	{
		Ok,
		NoConnection,
		RequestCouldNotBeSent,
		AcknowledgementTimeout,
		ResponseTimeout
	}
}
