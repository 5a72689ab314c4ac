namespace Galsabex.Payments.Core.Messaging
{public enum ClientResultType {Ok,
		/// <summary>
		/// Ok is the first member, so it has the value 0.
		/// </summary>
		NoConnection,
		RequestCouldNotBeSent,
		AcknowledgementTimeout,
		ResponseTimeout}}
namespace Galsabex.Payments.Core.Messaging.VMP
{using System;using System.Collections;using System.Collections.Generic;using System.Text;public enum VMPMessageType {Event = 0x00,
			Request = 0x01,
			Response = 0x02,
			AcknowledgedEvent = 0x03,
			AcknowledgedRequest = 0x04,
			AcknowledgedResponse = 0x05,
			Acknowledgement = 0x06}}
namespace Galsabex.Payments.Core.Net.TCP
{using System;using System.Runtime.InteropServices;public delegate void TcpConnectionHandler(TcpSocket socket);}
