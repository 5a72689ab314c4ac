namespace Galsabex.Payments.Core.Messaging
{
	public enum ClientResultType
	{
		Ok,
		/// <summary>
		/// Ok is the first member, so it has the value 0.
		/// </summary>
		NoConnection,
		RequestCouldNotBeSent,
		AcknowledgementTimeout,
		ResponseTimeout
	}
}
