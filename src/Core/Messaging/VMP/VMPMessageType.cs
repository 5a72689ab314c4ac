/*
 * Type codes kept in bits 0-6 of a VMP header's type byte.
 */
namespace Galsabex.Payments.Core.Messaging.VMP
{
	public enum VMPMessageType
	{
		Event = 0x00,
		Request = 0x01,
		Response = 0x02,
		AcknowledgedEvent = 0x03,
		AcknowledgedRequest = 0x04,
		AcknowledgedResponse = 0x05,
		Acknowledgement = 0x06
	}
}
