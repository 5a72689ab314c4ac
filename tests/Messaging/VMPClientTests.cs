/*
 * Drives VMPClient against a local VmpHost, a bare TcpListener peer and a raw StreamStack, then
 * checks VMPHeader serialisation on its own. Every host is built with port 0 so the system picks a
 * free port, which the client reads back through host.Port. The host tests expect each request's
 * payload to come back byte-reversed, so Request and Reversed form one fixed pair. The second and
 * third VmpHost arguments are true only in the SSL test and the silent-host test respectively.
 * Timing tests measure wall-clock time with DateTime.Now and allow generous upper bounds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Messaging;
using Galsabex.Payments.Core.Messaging.VMP;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.Core.Streams;
using Galsabex.Payments.Stubs;
using Xunit;

namespace Galsabex.Payments.Tests.Messaging
{
	public class VMPClientTests
	{
		/// <summary>
		/// Five seconds is the response wait for every request expected to succeed; the timing
		/// tests pass their own shorter values.
		/// </summary>
		static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
		static readonly ByteArray Request = ByteArray.Parse("0102030405");
		/// <summary>
		/// Request read back to front, which is what the host is expected to answer.
		/// </summary>
		static readonly ByteArray Reversed = ByteArray.Parse("0504030201");

		[Fact]
		public void ConnectReachesHost()
		{
			using (VmpHost host = new VmpHost(0, false, false))
			using (VMPClient client = new VMPClient("127.0.0.1", host.Port))
			{
				Assert.True(client.Connect());
			}
		}

		[Fact]
		public void SendRequestGetsHostAnswer()
		{
			using (VmpHost host = new VmpHost(0, false, false))
			using (VMPClient client = new VMPClient("127.0.0.1", host.Port))
			{
				// SourceNode is set before sending. The second overload takes an extra leading
				// number, 9 here, and must still get the same answer.
				client.SourceNode = 3;
				Assert.Equal(Reversed, client.SendRequest(VMPFormat.ETSL_v510, Request, Timeout));
				Assert.Equal(Reversed, client.SendRequest(9, VMPFormat.ETSL_v510, Request, Timeout));
			}
		}

		[Fact]
		public void SendRequestExWithAcknowledgements()
		{
			using (VmpHost host = new VmpHost(0, false, false))
			using (VMPClient client = new VMPClient("127.0.0.1", host.Port, true))
			{
				// Two rounds on one client check that an acknowledged exchange leaves the
				// connection usable for the next request.
				for (int i = 0; i < 2; i++)
				{
					ClientResult result = client.SendRequestEx(7, VMPFormat.ANZ_v450, Request, Timeout);
					Assert.Equal(ClientResultType.Ok, result.Result);
					Assert.Equal(Reversed, result.Response);
				}
			}
		}

		[Fact]
		public void TestRouteProbeIsSent()
		{
			using (VmpHost host = new VmpHost(0, false, false))
			using (VMPClient client = new VMPClient("127.0.0.1", host.Port, true))
			{
				Assert.True(client.TestRoute(VMPFormat.CAPv1));
				// The probe's unread 0xFF reply is skipped by its stale message ID.
				Assert.Equal(Reversed, client.SendRequest(VMPFormat.CAPv1, Request, Timeout));
			}
		}

		[Fact]
		public void TestRouteWithRequestWaitsForRouteReply()
		{
			using (VmpHost host = new VmpHost(0, false, false))
			using (VMPClient client = new VMPClient("127.0.0.1", host.Port, true))
			{
				client.SourceNode = 4;
				// The route is probed once with a payload and once with null; both probes must
				// succeed within the timeout.
				Assert.True(client.TestRoute(VMPFormat.StGeorge_v112, Request, Timeout));
				Assert.True(client.TestRoute(VMPFormat.StGeorge_v112, null, Timeout));
			}
		}

		[Fact]
		public void SilentHostGivesResponseTimeout()
		{
			using (VmpHost host = new VmpHost(0, false, true))
			using (VMPClient client = new VMPClient("127.0.0.1", host.Port))
			{
				// The request timeout is 1 s. At least 0.9 s shows the client waited, and at most
				// 4 s shows it did not fall back to the 5 s Timeout.
				DateTime start = DateTime.Now;
				ClientResult result = client.SendRequestEx(1, VMPFormat.ETSL_v600, Request, TimeSpan.FromSeconds(1));
				Assert.Equal(ClientResultType.ResponseTimeout, result.Result);
				Assert.InRange(DateTime.Now - start, TimeSpan.FromSeconds(0.9), TimeSpan.FromSeconds(4));
				// A route probe to the same silent host must fail rather than report success.
				Assert.False(client.TestRoute(VMPFormat.ETSL_v600, Request, TimeSpan.FromSeconds(1)));
			}
		}

		[Fact]
		public void EventsWithoutAckEndAtTheTimeout()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The host sends an event every 0.2 s for 6 s and never the request's ACK.
			Thread host = new Thread(() =>
			{
				// Writes throw once the client closes its end; the empty catch lets the thread end
				// quietly then.
				try
				{
					using (TcpClient peer = listener.AcceptTcpClient())
					{
						VMPHeader header = new VMPHeader();
						header.Type = VMPMessageType.Event;
						byte[] bytes = header.WriteToBuffer().Bytes;
						// 30 events 200 ms apart keep the host talking for about 6 s, longer than
						// the 2 s request timeout, so the events cannot end the wait themselves.
						for (int i = 0; i < 30; i++)
						{
							peer.GetStream().Write(bytes, 0, bytes.Length);
							Thread.Sleep(200);
						}
					}
				}
				catch (Exception)
				{}
			});
			host.Start();
			using (VMPClient client = new VMPClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, true))
			{
				client.AckTimeout = TimeSpan.FromSeconds(0.5);
				DateTime start = DateTime.Now;
				Assert.Equal(ClientResultType.ResponseTimeout, client.SendRequestEx(1, VMPFormat.ETSL_v600, Request, TimeSpan.FromSeconds(2)).Result);
				// The 1.9 s lower bound shows the call did not give up at the 0.5 s ACK timeout
				// while events kept arriving.
				Assert.InRange(DateTime.Now - start, TimeSpan.FromSeconds(1.9), TimeSpan.FromSeconds(3.5));
			}
			// The host thread is not joined; it ends when its writes fail or after its 30 events.
			listener.Stop();
		}

		[Fact]
		public void ReadOfBytesArrivingInPiecesWaitsTheWholeTimeout()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Client and peer are the two ends of one loopback connection, so bytes the writer
			// puts on peer arrive on the stream under test.
			using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
			using (TcpClient peer = listener.AcceptTcpClient())
			using (StreamStack stream = new StreamStack(new StreamConvertor(client.GetStream())))
			{
				// Bytes 0 to 4 go out 700 ms apart, so the last arrives near 2.8 s, well after the
				// first yet inside the 4 s read timeout.
				Thread writer = new Thread(() => { for (int i = 0; i < 5; i++) { peer.GetStream().WriteByte((byte)i); Thread.Sleep(700); } });
				writer.Start();
				// The read must return 5, so it has to keep waiting across the gaps instead of
				// returning after the first byte.
				Assert.Equal(5, stream.Read(new ByteArray(5, 0), 0, 5, 5, TimeSpan.FromSeconds(4)));
				// Joining before the using block ends keeps the writer from touching a disposed
				// peer.
				writer.Join();
			}
			listener.Stop();
		}

		[Fact]
		public void NothingListeningGivesNoConnection()
		{
			// FreePort supplies a port nothing is expected to listen on, so each call below meets
			// a refused connection.
			using (VMPClient client = new VMPClient("127.0.0.1", Logging.LoggingTests.FreePort()))
			{
				Assert.False(client.Connect());
				// Each entry point reports that failure in its own way: a NoConnection result, a
				// null response, or false.
				Assert.Equal(ClientResultType.NoConnection, client.SendRequestEx(1, VMPFormat.ETSL_v600, Request, Timeout).Result);
				Assert.Null(client.SendRequest(VMPFormat.ETSL_v600, Request, Timeout));
				Assert.False(client.TestRoute(VMPFormat.ETSL_v600));
			}
		}

		[Fact]
		public void SslRequestWithEitherAuthenticator()
		{
			using (VmpHost host = new VmpHost(0, true, false))
			{
				// Both authenticator kinds are given the name localhost, and each must complete
				// the handshake with the SSL host.
				ISecureProtocolAuthenticator[] authenticators = { new SslServerNameAuthenticator("localhost"), new TrustedSslServerAuthenticator("localhost") };
				foreach (ISecureProtocolAuthenticator authenticator in authenticators)
				{
					using (VMPClient client = new VMPClient("127.0.0.1", host.Port, true, SecureProtocol.SSL, authenticator))
					{
						Assert.Equal(Reversed, client.SendRequest(VMPFormat.Westpac_v160d, Request, Timeout));
					}
				}
				// A certificate for another name is refused, so no connection is made.
				using (VMPClient client = new VMPClient("127.0.0.1", host.Port, false, SecureProtocol.SSL, new SslServerNameAuthenticator("vmp.example")))
				{
					Assert.Equal(ClientResultType.NoConnection, client.SendRequestEx(1, VMPFormat.Westpac_v160d, Request, Timeout).Result);
				}
				// A client stream made with only the host name speaks the host's TLS 1.2.
				TcpSocket socket = new TcpSocket();
				// The socket joins the stack before it connects and the SSL modifier is pushed
				// only after connecting; IsEncrypted is checked straight after the push, so the
				// handshake must be complete by then.
				using (StreamStack stack = new StreamStack(socket))
				{
					socket.Connect(new IPEndPoint(IPAddress.Loopback, host.Port));
					SslClientStream ssl = new SslClientStream("localhost");
					stack.PushModifier(ssl);
					Assert.True(ssl.IsEncrypted);
				}
			}
		}
	}

	public class VMPHeaderTests
	{
		[Fact]
		public void HeaderRoundTripsEveryField()
		{
			VMPHeader header = new VMPHeader();
			// Values sit at the edges of their fields: a source node just below the 32-bit
			// maximum, a message ID with its top bit set and the largest positive payload size.
			header.SourceNode = 0xFFFFFFFE;
			header.DestNode = 0x01020304;
			header.MessageID = 0xF102030405060708;
			header.FormatCode = VMPFormat.TXPlus_v344;
			// 0x11 is cast straight to the enum, so the round trip must keep a type value whether
			// or not it matches a named member.
			header.Type = (VMPMessageType)0x11;
			header.PayloadSize = 0x7FFFFFFF;
			header.TestRoute = true;

			ByteArray buffer = header.WriteToBuffer();
			Assert.Equal(VMPHeader.Size, buffer.Count);
			VMPHeader read = VMPHeader.ReadFromBuffer(buffer);
			Assert.Equal(header.SourceNode, read.SourceNode);
			Assert.Equal(header.DestNode, read.DestNode);
			Assert.Equal(header.MessageID, read.MessageID);
			Assert.Equal(header.FormatCode, read.FormatCode);
			Assert.Equal((VMPMessageType)0x11, read.Type);
			Assert.Equal(header.PayloadSize, read.PayloadSize);
			Assert.True(read.TestRoute);
			// Writing the parsed header again must give the same bytes, so no field is lost or
			// changed between write and read.
			Assert.Equal(buffer, read.WriteToBuffer());
		}

		[Fact]
		public void MalformedHeaderIsRefused()
		{
			// Both malformed copies start from a valid default header, so each differs from it in
			// one byte only.
			ByteArray good = new VMPHeader().WriteToBuffer();
			ByteArray badMarker = new ByteArray(good);
			badMarker[0] = 0;
			ByteArray negativeSize = new ByteArray(good);
			// 0x80 in byte 24 makes the payload size negative, which the parser must refuse just
			// like a wrong first byte or a buffer one byte short.
			negativeSize[24] = 0x80;

			Assert.Throws<FormatException>(() => VMPHeader.ReadFromBuffer(good.SubArray(0, VMPHeader.Size - 1)));
			Assert.Throws<FormatException>(() => VMPHeader.ReadFromBuffer(badMarker));
			Assert.Throws<FormatException>(() => VMPHeader.ReadFromBuffer(negativeSize));
		}

		[Fact]
		public void TestRouteBitIsKeptApartFromType()
		{
			VMPHeader header = new VMPHeader();
			header.Type = VMPMessageType.AcknowledgedRequest;
			header.TestRoute = true;
			Assert.Equal(VMPMessageType.AcknowledgedRequest, header.Type);
			// With this type and the flag set, byte 3 of the written header must be 0x84.
			Assert.Equal(0x84, header.WriteToBuffer()[3]);

			// Setting the type afterwards clears the flag, as VMPClient's ACK of a probe relies on.
			header.Type = VMPMessageType.Acknowledgement;
			Assert.False(header.TestRoute);
			// Setting and then clearing the flag must leave the type as it was.
			header.TestRoute = true;
			header.TestRoute = false;
			Assert.Equal(VMPMessageType.Acknowledgement, header.Type);
		}
	}
}
