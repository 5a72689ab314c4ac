// Stands in for the VMP host that VMPClient (src/Core/Messaging/VMP/VMPClient.cs) sends its
// requests to. It listens on 127.0.0.1, acknowledges acknowledged requests and events, answers a
// test-route request with the single byte 0xFF, and answers every other request with a response
// under the same message ID and format, the nodes swapped, and the request's payload reversed
// (the real host would route the request on to its destination node; the stand-in does not).
// With -ssl it serves through the library's SslServerStream, with a self-signed certificate for
// CN=localhost made at start and trusted in Mono's trust store of the current user until it
// stops. With -silent it reads requests and never answers them.
//   Usage: mono VmpHost.exe port [-ssl] [-silent]      (port 0 picks a free port; Ctrl+C or kill stops it)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.Core.Messaging.VMP;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.Core.Streams;

namespace Galsabex.Payments.Stubs
{
	public class VmpHost : IDisposable
	{
		private static readonly TimeSpan WriteTimeout = TimeSpan.FromSeconds(5);
		private static SimpleLogger log_ = new SimpleLogger("VmpHost");

		private bool silent_;
		private X509Certificate2 certificate_;
		private Mono.Security.X509.X509Certificate trusted_;
		private TcpSocketListener listener_ = new TcpSocketListener();
		private List<TcpSocket> sockets_ = new List<TcpSocket>();

		public VmpHost(int port, bool ssl, bool silent)
		{
			silent_ = silent;
			if (ssl)
			{
				MakeCertificate();
			}
			listener_.StartListening(Serve, IPAddress.Loopback, port);
		}

		public int Port
		{
			get { return listener_.Address.Port; }
		}

		public void Dispose()
		{
			listener_.Dispose();
			lock (sockets_)
			{
				foreach (TcpSocket socket in sockets_)
				{
					socket.Dispose();
				}
				sockets_.Clear();
			}
			if (trusted_ != null)
			{
				Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Remove(trusted_);
				trusted_ = null;
			}
		}

		/// <summary>
		/// A self-signed certificate for CN=localhost, valid from a day ago for a day, with its key.
		/// </summary>
		private void MakeCertificate()
		{
			RSA key = new RSACryptoServiceProvider(2048);
			Mono.Security.X509.X509CertificateBuilder builder = new Mono.Security.X509.X509CertificateBuilder(3);
			builder.SerialNumber = Guid.NewGuid().ToByteArray();
			builder.IssuerName = "CN=localhost";
			builder.SubjectName = "CN=localhost";
			builder.NotBefore = DateTime.Now.AddDays(-1);
			builder.NotAfter = DateTime.Now.AddDays(1);
			builder.SubjectPublicKey = key;
			builder.Hash = "SHA256";
			byte[] der = builder.Sign(key);

			Mono.Security.X509.PKCS12 pfx = new Mono.Security.X509.PKCS12();
			pfx.Password = "VmpHost";
			pfx.AddCertificate(new Mono.Security.X509.X509Certificate(der));
			pfx.AddPkcs8ShroudedKeyBag(key, new Hashtable());
			certificate_ = new X509Certificate2(pfx.GetBytes(), "VmpHost");

			// Mono's TLS checks the server against the user's trusted roots in this store.
			trusted_ = new Mono.Security.X509.X509Certificate(der);
			Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Import(trusted_);
		}

		/// <summary>
		/// Serves one connection until the client closes it or sends a malformed header.
		/// </summary>
		private void Serve(TcpSocket socket)
		{
			lock (sockets_)
			{
				sockets_.Add(socket);
			}
			IStream stream = socket;
			try
			{
				if (certificate_ != null)
				{
					SslServerStream ssl = new SslServerStream(certificate_);
					ssl.AttachModifiedStream(socket);
					stream = ssl;
				}
				while (true)
				{
					ByteArray headerBuffer = stream.Read(VMPHeader.Size, TimeSpan.MaxValue);
					if (headerBuffer.Count < VMPHeader.Size)
					{
						break;
					}
					VMPHeader request = VMPHeader.ReadFromBuffer(headerBuffer);
					ByteArray payload = stream.Read(request.PayloadSize, TimeSpan.MaxValue);
					if (payload.Count < request.PayloadSize)
					{
						break;
					}
					log_.LogInfo("{0} {1} from node {2} to {3}, {4} bytes{5}", request.Type, request.MessageID,
						request.SourceNode, request.DestNode, payload.Count, request.TestRoute ? ", test route" : "");
					if (!silent_)
					{
						Answer(stream, headerBuffer, request, payload);
					}
				}
			}
			catch (Exception e)
			{
				log_.LogWarning("Connection ended - {0}", e.Message);
			}
			finally
			{
				lock (sockets_)
				{
					sockets_.Remove(socket);
				}
				if (stream != socket)
				{
					stream.Dispose();
				}
				socket.Dispose();
			}
		}

		private void Answer(IStream stream, ByteArray headerBuffer, VMPHeader request, ByteArray payload)
		{
			if ((request.Type == VMPMessageType.AcknowledgedRequest) || (request.Type == VMPMessageType.AcknowledgedEvent))
			{
				// The ACK is the received header with its type changed and no payload.
				VMPHeader ack = VMPHeader.ReadFromBuffer(headerBuffer);
				ack.PayloadSize = 0;
				ack.Type = VMPMessageType.Acknowledgement;
				stream.Write(ack.WriteToBuffer(), WriteTimeout);
			}
			if ((request.Type != VMPMessageType.Request) && (request.Type != VMPMessageType.AcknowledgedRequest))
			{
				return;
			}

			ByteArray answer = new ByteArray();
			if (request.TestRoute)
			{
				answer.Append((byte)0xFF);
			}
			else
			{
				for (int i = payload.Count - 1; i >= 0; i--)
				{
					answer.Append(payload[i]);
				}
			}

			VMPHeader response = new VMPHeader();
			response.MessageID = request.MessageID;
			response.SourceNode = request.DestNode;
			response.DestNode = request.SourceNode;
			response.FormatCode = request.FormatCode;
			response.Type = VMPMessageType.Response;
			response.PayloadSize = answer.Count;
			response.TestRoute = request.TestRoute;

			ByteArray buffer = response.WriteToBuffer();
			buffer.Append(answer);
			stream.Write(buffer, WriteTimeout);
		}

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: VmpHost.exe port [-ssl] [-silent]");
				return 2;
			}
			new ConsoleAppender().Open();
			VmpHost host = new VmpHost(int.Parse(args[0]), Array.IndexOf(args, "-ssl") > 0, Array.IndexOf(args, "-silent") > 0);
			Console.WriteLine("VMP host listening on 127.0.0.1:{0}", host.Port);

			Mono.Unix.UnixSignal.WaitAny(new Mono.Unix.UnixSignal[] {
				new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGINT), new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM) });
			host.Dispose();
			return 0;
		}
	}
}
