using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Galsabex.Payments.Core.Streams;
using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core.Net.TCP
{
	/// <summary>
	/// Represents a TCP socket.
	/// This socket implementation permits SOCKET operations to be performed concurrently.
	/// Note that to ensure the read operation does not block permanently,
	/// this implementation conducts read operations backed with timeouts. The default is
	/// set via the MaxTimeOut field.
	/// </summary>
	public class TcpSocket : DisposableObject, IStream
	{
		/// <summary>
		/// The maximum receive size for the read operation: 64KB.
		/// Note that we don't want to receive large amounts of data via a 
		/// single Receive() call on the socket. We've experienced cases where
		/// the Receive() method returned and the specified number of bytes are
		/// very late or where not received.
		/// </summary>
		private const int MaxReadSize = 65536;

		/// <summary>
		/// Sets the maximum send/receive timeout allowable by an operation on the stream.
		/// </summary>
		private static readonly TimeSpan MaxTimeOut = TimeSpan.FromMilliseconds(Int32.MaxValue);

		/// <summary>
		/// The socket.
		/// </summary>
		private Socket socket_;
		
		/// <summary>
		/// If TRUE, indicates that the peer has shutdown its sending stream.
		/// </summary>
		private bool endOfPeerStream_;
		
		/// <summary>
		/// Protects against concurrent reads.
		/// </summary>
		private object readMutex_ = new object();

		/// <summary>
		/// Protects against concurrent writes.
		/// </summary>
		private object writeMutex_ = new object();
		
		/// <summary>
		/// Creates a TCP-based socket.
		/// </summary>
		public TcpSocket()
		{
			socket_ = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Blocking stays on so that Connect waits for the connection to be made. Connect
			// switches the socket to non-blocking afterwards.
			socket_.Blocking = true;
		}

		/// <summary>
		/// Used by the Accept method to create a new Tcp socket.
		/// </summary>
		public TcpSocket(Socket socket)
		{
			socket_ = socket;
			// An accepted socket is already connected, so it goes non-blocking at once, as a
			// socket does after Connect. Reads and writes then wait in Poll instead of blocking in
			// Send or Receive.
			socket_.Blocking = false;
		}

		#region implementation DisposableObject

		/// <summary>
		/// Shuts down and closes the socket.
		/// </summary>
		protected override void OnDispose()
		{
			lock(lockObject_)
			{
				try
				{
					// The flag is raised first, so a Read loop stops at its next check even if
					// Shutdown or Close throws.
					endOfPeerStream_ = true;
					// Shutdown throws on a socket that never connected. Its failure is swallowed
					// so that Close still runs.
					socket_.Shutdown(SocketShutdown.Both);
				}
				catch{}

				try
				{
					socket_.Close();
				}
				catch{}
			}
		}

		#endregion
		
		/// <summary>
		/// Returns the endpoint on the local machine for the socket.
		/// </summary>
		public IPEndPoint LocalEndPoint
		{
			get
			{
				ThrowOnDisposed();
				return socket_.LocalEndPoint as IPEndPoint;
			}
		}
		
		/// <summary>
		/// Returns the remote endpoint for the socket.
		/// </summary>
		public IPEndPoint RemoteEndPoint
		{
			get
			{
				ThrowOnDisposed();
				return socket_.RemoteEndPoint as IPEndPoint;
			}
		}
		
		/// <summary>
		/// Connects the socket to the specified IP address and port number.
		/// </summary>
		/// <exception cref="SocketException">A connection establishment attempt has failed
		/// due to socket issues.</exception>
		public void Connect(IPEndPoint endPoint)
		{
			if(endPoint == null) throw new ArgumentNullException("endPoint", "connection address cannot be null");
			
			lock(lockObject_)
			{
				ThrowOnDisposed();
				socket_.Connect(endPoint);
				// From here on, Send and Receive return or throw WouldBlock instead of waiting.
				// Write and Read do their waiting in Poll, bounded by their timeouts.
				socket_.Blocking = false;
			}
		}

		/// <summary>
		/// Connects the socket to the specified IP address and port number.
		/// </summary>
		public void Connect(string ipAddrOrDnsName, int port)
		{
			if(ipAddrOrDnsName == null) throw new ArgumentNullException("ipAddrOrDnsName", "cannot be null");
			// The socket is created for InterNetwork, so the endpoint must carry an IPv4 address.
			Connect(new IPEndPoint(Galsabex.Payments.Core.DeviceIndependent.Environment.GetIPV4Address(ipAddrOrDnsName), port));
		}
		
		#region implementation IStream

		/// <summary>
		/// Returns the implementation socket for direct access.
		/// </summary>
		public Socket Socket
		{
			get
			{				
				ThrowOnDisposed();
				return socket_;
			}
		}

		/// <summary>
		/// Gets and sets the send buffer size (in bytes) of the socket.
		/// </summary>
		public int SendBufferSize
		{
			get
			{
				lock(lockObject_)
				{
					ThrowOnDisposed();
					return socket_.SendBufferSize;
				}
			}
			set
			{
				lock(lockObject_)
				{
					if(value < 1) throw new ArgumentOutOfRangeException("SendBufferSize", "must be 1 or greater");
					ThrowOnDisposed();
					socket_.SendBufferSize = value;
				}
			}
		}

		/// <summary>
		/// Gets and sets the receive buffer size (in bytes) of the socket.
		/// </summary>
		public int ReceiveBufferSize
		{
			get
			{
				lock(lockObject_)
				{
					ThrowOnDisposed();
					return socket_.ReceiveBufferSize;
				}
			}
			set
			{
				lock(lockObject_)
				{
					if(value < 1) throw new ArgumentOutOfRangeException("ReceiveBufferSize", "must be 1 or greater");
					ThrowOnDisposed();
					socket_.ReceiveBufferSize = value;
				}
			}
		}

		/// <summary>
		/// Sends the specified amount of data out on the socket.
		/// </summary>
		public int Write(ByteArray buffer, int index, int count, TimeSpan timeout)
		{
			if(buffer == null) throw new ArgumentNullException("buffer", "cannot be null");
			if(index < 0) throw new ArgumentException("index must be >= 0", "index");
			if(index + count > buffer.Count) throw new ArgumentException("buffer size too small", "buffer");
			if(count < 0) throw new ArgumentException("write count must be >= 0", "count");
			if(timeout < TimeSpan.Zero) throw new ArgumentOutOfRangeException("timeout", "must be 0 secs or more");

			// Monitor.TryEnter rejects a TimeSpan above Int32.MaxValue milliseconds (about 24.8
			// days), so larger values such as TimeSpan.MaxValue are clamped to that.
			if(timeout > MaxTimeOut) timeout = MaxTimeOut; // if too large then set to lib default.

			int writtenSoFar = 0;
			int bytesLeftToWriteAtOnce;
			bool hasExceededTimeout = false;
			// Poll takes microseconds, so 250000 is 0.25 s. A shorter timeout shortens the poll:
			// 100 ms gives 100000, and a zero timeout gives a single poll that does not wait.
			int writePollTime = 250000; // .25 of a seconds - default poll time
			if(writePollTime > timeout.TotalMilliseconds * 1000) writePollTime = (int) timeout.TotalMilliseconds * 1000;
			// Time spent waiting for the write lock counts against this same timeout.
			DateTime timeStarting = DateTime.Now;

			// If another writer holds the lock past the timeout, nothing is sent and 0 is
			// returned.
			if(Monitor.TryEnter(writeMutex_, timeout))
			{
				try
				{
					lock(lockObject_)
					{
						ThrowOnDisposed();
						if (!socket_.Connected) throw new SocketException((int) SocketError.ConnectionAborted);
					}
	
					while(writtenSoFar < count && !hasExceededTimeout)
					{
						lock(lockObject_)
						{
							ThrowOnDisposed();
							if (!socket_.Connected) throw new SocketException((int) SocketError.ConnectionAborted);
							
							bytesLeftToWriteAtOnce = count - writtenSoFar;
							// Each Send is capped at the send buffer size. For example, 20000
							// bytes with an 8192-byte buffer go out as 8192, 8192 and 3616.
							if(bytesLeftToWriteAtOnce > socket_.SendBufferSize)
							{
								bytesLeftToWriteAtOnce = socket_.SendBufferSize;
							}
						}
						
						// Poll runs outside lockObject_, so Dispose is not held up for the poll
						// interval.
						if(socket_.Poll(writePollTime, SelectMode.SelectWrite))
						{
							int sentBytes = socket_.Send(buffer.Bytes, 
								index + writtenSoFar, 
								bytesLeftToWriteAtOnce, 
								SocketFlags.None);
							
							writtenSoFar += sentBytes;
							// dirty hack around apparent mono bug
							if(sentBytes == 0) throw new SocketException((int) SocketError.ConnectionAborted);
						}
						
						// The timeout is checked only after each pass, so one poll or send may run
						// past it.
						hasExceededTimeout = (DateTime.Now - timeStarting) >= timeout;
					}
				}
				finally
				{
					Monitor.Exit(writeMutex_);
				}
			}
			
			// Less than count comes back when the timeout ends the loop or the write lock was not
			// obtained, so callers must compare.
			return writtenSoFar;
		}

		/// <summary>
		/// Writes all of the data in the specified byte array to the socket -
		/// or until MaxTimeOut is reached (whichever occurs first).
		/// </summary>
		public int Write(ByteArray buffer)
		{
			if(buffer == null) throw new ArgumentNullException("buffer", "cannot be null");
			
			return Write(buffer, 0, buffer.Count, TimeSpan.MaxValue);
		}

		/// <summary>
		/// Writes all of the data in the specified byte array to the socket -
		/// or until timeout is reached (whichever occurs first).
		/// </summary>
		public int Write(ByteArray buffer, TimeSpan timeout)
		{
			if(buffer == null) throw new ArgumentNullException("buffer", "cannot be null");

			return Write(buffer, 0, buffer.Count, timeout);
		}

		/// <summary>
		/// Sends a flag to the remote-end of the stream signaling
		/// that no further data will be sent.
		/// </summary>
		public void EndStream()
		{
			ThrowOnDisposed();

			socket_.Shutdown(SocketShutdown.Send);
		}

		/// <summary>
		/// Read the specified number of bytes from the socket into the specified
		/// buffer.
		/// </summary>
		public int Read(ByteArray buffer, int index, int count, TimeSpan timeout)
		{
			// minCount equals count here, so the call waits for all count bytes, the timeout or
			// end of stream.
			return Read(buffer, index, count, count, timeout);
		}

		/// <summary>
		/// This read method is preffered because it won't return until minCount bytes are read
		/// when maxCount bytes read.
		/// </summary>
		public int Read(ByteArray buffer, int index, int minCount, int maxCount, TimeSpan timeout)
		{
			if(buffer == null) throw new ArgumentNullException("buffer");
			if(index < 0)throw new ArgumentOutOfRangeException("index", index, "index must be >= 0");
			if(index + maxCount > buffer.Count) throw new ArgumentException("buffer size too small", "buffer");
			if(minCount < 0)throw new ArgumentOutOfRangeException("minCount", minCount, "min count must be >= 0");
			if(maxCount < minCount)throw new ArgumentOutOfRangeException("maxCount", maxCount, "max count must be >= minCount");
			if(timeout < TimeSpan.Zero) throw new ArgumentOutOfRangeException("timeout", timeout.TotalSeconds, "timeout must be 0 secs or more");

			if(timeout > MaxTimeOut) timeout = MaxTimeOut; // if too large then set to lib default.

			int totalBytesRead = 0;
			bool hasExceededTimeout = false;
			int pollTime = 250000; // .25 of a seconds - default poll time
			if(pollTime > timeout.TotalMilliseconds * 1000) pollTime = (int) timeout.TotalMilliseconds * 1000;
			DateTime timeStarting = DateTime.Now;
			
			// A reader that cannot get the read lock within the timeout returns 0 without touching
			// the socket.
			if(Monitor.TryEnter(readMutex_, timeout))
			{
				try
				{
					ThrowOnDisposed();
					// The loop ends once minCount bytes are in, though one Receive may have
					// brought up to maxCount. With minCount 0, or once endOfPeerStream_ is set, no
					// receive is made and 0 is returned.
					while(totalBytesRead < minCount && !hasExceededTimeout && !endOfPeerStream_)
					{
						ThrowOnDisposed();

						try
						{
							int bytesToReadAtOnce = maxCount - totalBytesRead;
							// Each Receive asks for at most MaxReadSize bytes. For example,
							// maxCount 150000 is read as 65536, 65536 and 18928.
							if(bytesToReadAtOnce > MaxReadSize) bytesToReadAtOnce = MaxReadSize;

							// Poll also reports readable when the peer has closed. The Receive
							// that follows then returns 0.
							if(socket_.Poll(pollTime, SelectMode.SelectRead))
							{
								int bytesRead = socket_.Receive(buffer.Bytes, 
									index + totalBytesRead,
									bytesToReadAtOnce,
									SocketFlags.None);
		
								totalBytesRead += bytesRead;
								
								// detect end of stream
								if(bytesRead == 0)endOfPeerStream_ = true;
							}
						}
						catch(SocketException ex)
						{
							// Connection-loss errors end the stream instead of throwing, so the
							// caller gets the bytes read so far and EndOfStream turns true.
							// WouldBlock and Interrupted just retry. Other errors propagate after
							// the read lock is released.
							switch(ex.SocketErrorCode)
							{
								//indicates socket failure.
								case SocketError.NetworkDown:
								case SocketError.NetworkReset:								
								case SocketError.ConnectionAborted:
								case SocketError.ConnectionReset:
								case SocketError.NotConnected:
								case SocketError.Shutdown:
								case SocketError.HostDown:
								case SocketError.Disconnecting:
									endOfPeerStream_ = true;
									break;
								
								// if no data burn time and try again (if timeout allows it).
								case SocketError.Interrupted:
								case SocketError.WouldBlock:
									break;
								
								default:
									throw;
							}	
						}

						hasExceededTimeout = (DateTime.Now - timeStarting) >= timeout;
					}
				}
				finally
				{
					Monitor.Exit(readMutex_);
				}
			}

			return totalBytesRead;
		}

		/// <summary>
		/// Reads exactly the specified number of bytes or nothing if
		/// time-out elapses before the data can be wholly read.
		/// </summary>
		public ByteArray Read(int count, TimeSpan timeout)
		{
			if(count < 0) throw new ArgumentOutOfRangeException("count", "must be 0 or greater");
			
			ByteArray buffer = new ByteArray(count, 0);
			int bytesRead = Read(buffer, 0, count, timeout);
			// On timeout or end of stream, the array is cut down to the bytes actually received,
			// which may be none.
			return bytesRead == buffer.Count ? buffer : buffer.SubArray(0, bytesRead);
		}

		/// <summary>
		/// Begins a read operation on the socket.
		/// <seealso cref="TcpSocketReadOperation.WaitForCompletion"/>
		/// </summary>
		public IStreamReadOperation BeginRead(int bytes)
		{
			return BeginRead(bytes, null);
		}

		/// <summary>
		/// Begins a read operation on the socket.
		/// </summary>
		public IStreamReadOperation BeginRead(int bytes, EventHandler readCompleteHandler)
		{
			lock(lockObject_)
			{
				ThrowOnDisposed();
				TcpSocketReadOperation readOp = new TcpSocketReadOperation(this);
				// Minimum and maximum are both bytes, so completion needs the full count.
				readOp.Begin(bytes, bytes, readCompleteHandler);
				return readOp;
			}
		}

		/// <summary>
		/// Begins a read operation on the socket. This is the PREFFERED READ METHOD because
		/// this method won't return with the read complete event until minBytes are read. 
		/// However, this method will return if maxBytes are read
		/// </summary>
		public IStreamReadOperation BeginRead(int minBytes, int maxBytes, EventHandler readCompleteHandler)
		{
			lock(lockObject_)
			{
				ThrowOnDisposed();
				TcpSocketReadOperation readOp = new TcpSocketReadOperation(this);
				readOp.Begin(minBytes, maxBytes, readCompleteHandler);
				return readOp;
			}
		}

		/// <summary>
		/// Indicates that the other-end of the stream has shutdown
		/// its sending ability.
		/// </summary>
		public bool EndOfStream
		{
			get
			{
				ThrowOnDisposed();
				return endOfPeerStream_;
			}
		}

		/// <summary>
		/// Returns a framework stream wrapping this socket.
		/// </summary>
		public System.IO.Stream GetFrameworkStream()
		{
			return new FrameworkStream(this);
		}

		/// <summary>
		/// Returns a framework stream wrapping this socket.
		/// </summary>
		public System.IO.Stream GetFrameworkStream(bool disposeBaseStreamOnClose)
		{
			return new FrameworkStream(this, disposeBaseStreamOnClose);
		}

		#endregion

		/// <summary>
		/// Asynchronous read operation.
		/// </summary>
		internal class TcpSocketReadOperation : IStreamReadOperation
		{
			/// <summary>
			/// Buffer to place bytes U.
			/// </summary>
			private ByteArray buffer_;
			
			/// <summary>
			/// Bytes that have been read thus far.
			/// </summary>
			private int bytesRead_;
			
			/// <summary>
			/// Min. number of bytes to read from the socket before returning the read operation.
			/// </summary>
			private int minBytesToRead_;

			/// <summary>
			/// Max. number of bytes to read from the socket before returning the read operation.
			/// </summary>
			private int maxBytesToRead_;
			
			/// <summary>
			/// socket to read from.
			/// </summary>
			private TcpSocket socket_;

			/// <summary>
			/// Called when the read operation has completed.
			/// </summary>
			private EventHandler readCompleteHandler_;

			/// <summary>
			/// Async. info. for the read call.
			/// </summary>
			private IAsyncResult asyncResult_;
			
			/// <summary>
			/// Object lock
			/// </summary>
			private object lockObject_ = new Object();
			
			/// <summary>
			/// If TRUE, then indicates the read operation is complete. This
			/// might be because it has aborted because of exhusted timeout,
			/// buffer is full or the stream has closed.
			/// </summary>
			private bool isComplete_;
			
			/// <summary>
			/// true if the socket has started being read.
			/// </summary>
			private bool started_;
			
			/// <summary>
			/// Logger instance.
			/// </summary>
			private static SimpleLogger logger_ = new SimpleLogger("TcpSocketReadOperation");

			/// <summary>
			/// Constructor.
			/// </summary>
			public TcpSocketReadOperation(TcpSocket socket)
			{
				socket_ = socket;
			}

			#region implement IAsyncOperation (via IStreamReadOperation)
			
			/// <summary>
			/// Blocks the caller until the read operation has completed.
			/// </summary>
			public bool WaitForCompletion(TimeSpan timeout)
			{
				// This is the deadline for the whole wait, fixed before waiting for the start.
				DateTime deadline = DateTime.Now.Add(timeout);
				
				// wait for operation to start
				while(!started_)
				{
					// StartRead sets started_ whether BeginReceive succeeds or throws, and Begin sets
					// it when no receive is needed. After this loop, either asyncResult_ is assigned
					// or the operation is already complete.
					Thread.Sleep(TimeSpan.FromSeconds(0.05));
				}
				
				// wait for operation to complete
				TimeSpan timeoutLeft;
				while(!isComplete_ && DateTime.Now < deadline)
				{
					// check for thead timeout - negative numbers throw exception
					timeoutLeft = deadline - DateTime.Now;
					if(timeoutLeft >= TimeSpan.Zero)
					{
						lock(lockObject_)
						{
							// wait for the operation to end
							asyncResult_.AsyncWaitHandle.WaitOne(timeoutLeft, false);
						}
					}				
				}		

				return isComplete_;
			}

			#endregion
			
			#region implement IStreamReadOperation

			/// <summary>
			/// Begins an async. read operation.
			/// </summary>
			public void Begin(int minBytesToRead, int maxBytesToRead, EventHandler completionHandler)
			{
				lock(lockObject_)
				{
					// buffer_ stays null until the first Begin, so it doubles as the started-once
					// marker, and a second call throws.
					if(buffer_ == null)
					{
						bytesRead_ = 0;
						minBytesToRead_ = minBytesToRead;
						maxBytesToRead_ = maxBytesToRead;
						readCompleteHandler_ = completionHandler;
						buffer_ = new ByteArray(maxBytesToRead_, 0);
						
						// perform any immediate read ops - if the stream does not close or reach 0 bytes
						bytesRead_ += socket_.Read(buffer_, 0, minBytesToRead, maxBytesToRead, TimeSpan.Zero);
						
						// The zero-timeout Read takes only data already waiting. If that is not
						// enough, the rest comes through BeginReceive.
						if(bytesRead_ < minBytesToRead)
						{
							// On a pool thread the receive is issued directly. Otherwise it is
							// queued, so it is not issued on the caller's thread.
							if(Thread.CurrentThread.IsThreadPoolThread)StartRead();
							else
							{
								ThreadPool.QueueUserWorkItem(StartNewRead);
							}
						}
						else
						{
							// Everything arrived at once. The handler is still queued to the pool
							// and never runs inside Begin while lockObject_ is held. No receive is
							// needed, so the operation counts as started for WaitForCompletion.
							started_ = true;
							Complete();
							if(readCompleteHandler_ != null)
							{
								// execute the completion on a threadpool thread
								ThreadPool.QueueUserWorkItem(ExecuteHandler);
							}
						}
					}
					else
					{					
						throw new NotSupportedException("Attempt to call Begin() twice.");
					}
				}
			}

			/// <summary>
			/// Waits until the read operation is complete, checking every
			/// 10 seconds, and returns the data read.
			/// </summary>
			public ByteArray End()
			{		
				// End has no overall limit and returns only after the operation completes.
				if(!isComplete_) while(!WaitForCompletion(TimeSpan.FromSeconds(10))){}
				// Only the bytes read are returned, which can be fewer than the minimum when the
				// stream ended.
				return buffer_.SubArray(0, bytesRead_);
			}
			
			#endregion

			/// <summary>
			/// Called when the data is available on the socket.
			/// </summary>
			private void OnReadComplete(IAsyncResult result)
			{
				// Set once the next receive is started: that receive, or StartRead on its failure,
				// calls the handler, so this callback does not.
				bool restarted = false;
				try
				{
					// receive incomming data
					int newBytes = socket_.Socket.EndReceive(result);
				
					if(newBytes > 0)
					{
						// Completion is judged against the minimum. The maximum only bounds the
						// buffer space offered to BeginReceive.
						bytesRead_ += newBytes;
						
						// need more data?
						if(bytesRead_ < minBytesToRead_)
						{
							// NOTE: if there is a problem reading the socket - then this read operation is completed
							try
							{
								StartRead();
								restarted = true;
							}
							catch
							{
								CompleteAndEndStream();
							}
						}
						else Complete();					
					}
					else CompleteAndEndStream(); // end of stream reached
				}

				// assume socket connection to other stream has broken
				catch
				{
					CompleteAndEndStream();
				}
				finally
				{
					// After a synchronous completion, this callback runs on the thread that called
					// BeginReceive, inside StartRead's lock, so the handler is queued instead of
					// run there.
					if(!restarted && isComplete_ && readCompleteHandler_ != null)
					{
						// immediate execution - if background going around the thread twice
						if(result.CompletedSynchronously)
						{
							ThreadPool.QueueUserWorkItem(ExecuteHandler);
						}
						else
						{
							// syncronous - executes on the callers (in this case thread poll)
							ExecuteHandler(null);
						}
					}
				}
			}

			/// <summary>
			/// Called to wrap the calling to the read complete
			/// hnadler.
			/// </summary>
			private void ExecuteHandler(object state)
			{
				try
				{
					// The handler gets null event args. Its exceptions are logged and not
					// rethrown, since an unhandled exception on a pool thread ends the process.
					readCompleteHandler_(this, null);
				}
				catch(Exception ex)
				{
					logger_.LogWarning("Completion handler threw exception: {0}", ex);
				}
			}

			/// <summary>
			/// Starts a read operation on the socket.
			/// </summary>
			private void StartRead()
			{
				lock(lockObject_)
				{
					try
					{
						// This receives into the unused tail of the buffer. For example, a maximum
						// of 100 with 30 read gives offset 30 and room for 70 bytes.
						asyncResult_ = socket_.Socket.BeginReceive(buffer_.Bytes, 
							bytesRead_,
							maxBytesToRead_ - bytesRead_,
							SocketFlags.None, 
							OnReadComplete,
							null);
						
						// This is set only after asyncResult_ is assigned, so WaitForCompletion
						// never sees a started operation without a handle.
						started_ = true;
					}
					catch(Exception e)
					{
						// This is also set on failure, so WaitForCompletion leaves its start loop.
						started_ = true;
						// On this path the handler runs directly on the current thread, inside
						// lockObject_, not through the pool; ExecuteHandler logs its exceptions.
						CompleteAndEndStream();
						
						// notify async. client operation is complete - in error				
						if(readCompleteHandler_ != null)ExecuteHandler(null);
						
						// best effort on unknown errors
						try{logger_.LogError("StartNewRead; Caught unhandled exception: {0}", e);}catch{}
					}
				}
			}

			/// <summary>
			/// Called to wrap the starting of a new read operation on a background
			/// thread.
			/// </summary>
			private void StartNewRead(object context)
			{
				StartRead();
			}
			
			/// <summary>
			/// Called to indicate that it is complete.
			/// </summary>
			private void Complete()
			{
				isComplete_ = true;
			}
			
			/// <summary>
			/// Notes the current state as the EndOfStream.
			/// </summary>
			private void CompleteAndEndStream()
			{
				isComplete_ = true;
				// Marking the owning socket means later Read calls on it return at once without
				// receiving.
				socket_.endOfPeerStream_ = true;
			}			
		}		
	}
}
