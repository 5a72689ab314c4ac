/*
 * Checks the stream adapters against framework streams. The cases are a read that completes inside
 * BeginRead, an asynchronous read on a closed stream, the default timeouts of the framework view,
 * and a write that times out over a real loopback TCP connection. InlineStream forces the adapters
 * down the path where completion and callback happen before BeginRead returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Net.TCP;
using Galsabex.Payments.Core.Streams;
using Xunit;

namespace Galsabex.Payments.Tests.Core
{
	public class StreamTests
	{
		/// <summary>
		/// A memory stream whose asynchronous reads finish inside BeginRead, as a stream with the
		/// data at hand may do.
		/// </summary>
		class InlineStream : MemoryStream
		{
			public InlineStream(byte[] bytes) : base(bytes)
			{
			}

			public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
			{
				// The task runs on the calling thread and the callback fires before BeginRead
				// returns, so the caller gets an already completed result whose callback has
				// already run. EndRead unwraps that same task.
				Task<int> task = new Task<int>(() => Read(buffer, offset, count));
				task.RunSynchronously();
				callback(task);
				return task;
			}

			public override int EndRead(IAsyncResult asyncResult)
			{
				return ((Task<int>)asyncResult).GetAwaiter().GetResult();
			}
		}

		[Fact]
		public void ShortReadFinishingInlineCompletesOnce()
		{
			int calls = 0;
			// Asks for 5 bytes from a stream holding 3, and expects the read to end with the 3
			// available and the handler to run exactly once despite the inline completion.
			IStreamReadOperation read = new StreamConvertor(new InlineStream(new byte[3])).BeginRead(5, 5, delegate { calls++; });
			Assert.Equal(3, read.End().Count);
			Assert.Equal(1, calls);
		}

		[Fact]
		public void FailedAsyncReadThrowsInsteadOfEndingTheStream()
		{
			InlineStream closed = new InlineStream(new byte[4]);
			closed.Close();
			// Both the stack-wrapped and the bare convertor must report the closed stream as an
			// IOException from EndRead, not as a zero-length end of stream.
			foreach (IStream stream in new IStream[] { new StreamStack(new StreamConvertor(closed)), new StreamConvertor(closed) })
			{
				Stream framework = stream.GetFrameworkStream();
				Assert.Throws<IOException>(() => framework.EndRead(framework.BeginRead(new byte[4], 0, 4, null, null)));
			}
		}

		[Fact]
		public void UnlimitedFrameworkStreamTimeoutsReadInfinite()
		{
			Stream framework = new StreamConvertor(new MemoryStream()).GetFrameworkStream();
			Assert.Equal(Timeout.Infinite, framework.ReadTimeout);
			framework.WriteTimeout = Timeout.Infinite;
			Assert.Equal(Timeout.Infinite, framework.WriteTimeout);
		}

		[Fact]
		public void WriteThatTimesOutThrows()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			TcpSocket socket = new TcpSocket();
			socket.Connect(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
			// The peer never reads, so the write cannot finish in time.
			using (TcpClient peer = listener.AcceptTcpClient())
			using (Stream framework = socket.GetFrameworkStream(true))
			{
				framework.WriteTimeout = 500;
				// 64 << 20 is 64 MiB, more than the socket buffers take while the peer never
				// reads, so the 500 ms write timeout has to trip.
				Assert.Throws<IOException>(() => framework.Write(new byte[64 << 20], 0, 64 << 20));
			}
			listener.Stop();
		}
	}
}
