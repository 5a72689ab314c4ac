using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.Core.Testing;
using Galsabex.Payments.Tests.Logging;
using Xunit;

namespace Galsabex.Payments.Tests.Core
{
	// The accept failure is simulated process-wide, so no other listener may run meanwhile.
	[CollectionDefinition("Tcp", DisableParallelization = true)]
	public class TcpCollection
	{
	}

	[Collection("Tcp")]
	public class TcpTests
	{
		[Fact]
		public void ReadOperationsEndWhenTheBytesAreWaitingOrTheSocketIsGone()
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			TcpSocket socket = new TcpSocket();
			try
			{
				socket.Connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
				using (TcpClient peer = server.AcceptTcpClient())
				{
					// All the bytes are there when the read begins.
					peer.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
					Assert.True(SpinWait.SpinUntil(() => socket.Socket.Available == 3, 5000));
					IStreamReadOperation read = socket.BeginRead(3);
					Task<bool> wait = Task.Run(() => read.WaitForCompletion(TimeSpan.FromSeconds(1)));
					Assert.True(wait.Wait(5000) && wait.Result);
					Assert.Equal(new byte[] { 1, 2, 3 }, read.End().Bytes);
				}

				// The peer has gone and the socket is closed under the TcpSocket: the receive cannot
				// start, and the handler's exception stays inside the operation.
				Assert.Equal(0, socket.Read(1, TimeSpan.FromSeconds(5)).Count);
				socket.Socket.Close();
				ManualResetEvent called = new ManualResetEvent(false);
				IStreamReadOperation failed = socket.BeginRead(1, (sender, e) => { called.Set(); throw new InvalidOperationException("handler"); });
				Assert.True(called.WaitOne(5000));
				Assert.True(failed.WaitForCompletion(TimeSpan.FromSeconds(1)));
			}
			finally
			{
				socket.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void ListenerDisposedAfterAnAcceptFailureStaysClosed()
		{
			int port = LoggingTests.FreePort();
			TcpSocketListener listener = new TcpSocketListener();
			listener.StartListening(socket => socket.Dispose(), IPAddress.Loopback, port);
			Exceptions.EndAccept.Enable(1);
			try
			{
				// The failed accept queues a restart 3 s later; the listener is disposed before it.
				using (TcpClient client = new TcpClient("127.0.0.1", port))
				{
					Thread.Sleep(500);
				}
				listener.Dispose();
				Thread.Sleep(4000);
				Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port).Close());
			}
			finally
			{
				Exceptions.EndAccept.Disable();
				listener.Dispose();
			}
		}
	}
}
