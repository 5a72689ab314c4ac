using System;
using System.IO;

using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core.Streams
{
    /// <summary>
    /// Base class for a seekable stream.
    /// </summary>
    public abstract class StreamBase : DisposableObject, IStream 
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="minCount"></param>
		/// <param name="maxCount"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public abstract int Read(ByteArray buffer, int index, int minCount, int maxCount, TimeSpan timeout);
        
		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public abstract int Write(ByteArray buffer, int index, int count, TimeSpan timeout);
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public int Read(ByteArray buffer, int index, int count, TimeSpan timeout) 
        {
			// Asks for exactly count bytes by passing count as both the minimum and the maximum.
			return this.Read(buffer, index, count, count, timeout);
		}
        
		/// <summary>
		/// 
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="readCompleteHandler"></param>
		/// <returns></returns>
		public IStreamReadOperation BeginRead(int bytes, EventHandler readCompleteHandler)  
        {
			return this.BeginRead(bytes, bytes, readCompleteHandler);
		}
        
		/// <summary>
		/// 
		/// </summary>
		/// <param name="minBytes"></param>
		/// <param name="maxBytes"></param>
		/// <param name="readCompleteHandler"></param>
		/// <returns></returns>
		public virtual IStreamReadOperation BeginRead(int minBytes, int maxBytes, EventHandler readCompleteHandler) 
        {
			this.ThrowOnDisposed();

			StreamReadOperation streamAsyncReadOperation = new StreamReadOperation(this);
			streamAsyncReadOperation.Begin(minBytes, maxBytes, readCompleteHandler);

			return streamAsyncReadOperation;
		}
        
		/// <summary>
		/// Reads a number of bytes from the stream.
		/// </summary>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>The bytes actually read.</returns>
		public virtual ByteArray Read(int count)  
        {
			// TimeSpan.MaxValue is passed as the timeout, so the read can wait indefinitely.
			return this.Read(count, TimeSpan.MaxValue);
		}
		
		/// <summary>
		/// Reads a number of bytes from the stream.
		/// </summary>
		/// <param name="count">The number of bytes to read.</param>
		/// <param name="timeout"></param>
		/// <returns>The bytes actually read.</returns>
		public virtual ByteArray Read(int count, TimeSpan timeout) 
        {
			this.ThrowOnDisposed();

			if(count < 0) 
			{
				throw new ArgumentOutOfRangeException("count", "must be 0 or greater");
			}

			ByteArray buffer = new ByteArray(count, 0);
			int bytesRead = this.Read(buffer, 0, count, timeout);

			// The buffer is returned as is only when it was filled completely; a short read
			// returns a trimmed copy of the bytes actually read.
			if(bytesRead == buffer.Count) 
			{
				return buffer;
			}
			
            return buffer.SubArray(0, bytesRead);
		}
        
		/// <summary>
		/// Writes the buffer to the stream.
		/// </summary>
		/// <param name="buffer">The buffer to write.</param>
		/// <returns>The number of bytes written.</returns>
		public virtual int Write(ByteArray buffer) 
        {
			return this.Write(buffer, TimeSpan.MaxValue);
		}
        
		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public virtual int Write(ByteArray buffer, TimeSpan timeout) 
        {
			this.ThrowOnDisposed();

			if(buffer == null) 
			{
				throw new ArgumentNullException("buffer", "cannot be null");
			}

			return this.Write(buffer, 0, buffer.Count, timeout);
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public virtual Stream GetFrameworkStream()  
        {
			return new FrameworkStream(this);
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="disposeBaseStreamOnClose"></param>
		/// <returns></returns>
		public virtual Stream GetFrameworkStream(bool disposeBaseStreamOnClose)  
        {
			return new FrameworkStream(this, disposeBaseStreamOnClose);
		}


        /// <summary>
		/// Asynchronous read from a stream.
		/// </summary>
		internal class StreamReadOperation : IStreamReadOperation
		{
			/// <summary>
			/// 
			/// </summary>
			/// <param name="stream"></param>
			public StreamReadOperation(IStream stream) 
			{
				this.stream_ = stream;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="timeout"></param>
			/// <returns></returns>
			public bool WaitForCompletion(TimeSpan timeout)
			{
				if(!this.isComplete_)
				{
					try
					{
						// The exitContext argument is false, so the wait does not leave the
						// synchronisation context. If the wait itself throws, the caller backs off
						// briefly and then reports the current state.
						this.completeEvent_.WaitOne(timeout, false);
					}
					catch
					{
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));
					}
				}

				return this.isComplete_;
			}
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="minBytes"></param>
			/// <param name="maxBytes"></param>
			/// <param name="completionHandler"></param>
			public void Begin(int minBytes, int maxBytes, EventHandler completionHandler) 
			{
				lock(this.lockObject_) 
				{
					// A null buffer means Begin has not run yet; that makes each operation
					// single-use.
					if(this.buffer_ == null) // Can only call Begin() once
					{
						this.bytesRead_ = 0;
						this.minBytes_ = minBytes; 
						this.maxBytes_ = maxBytes; 
						this.readCompleteHandler_ = completionHandler;
						// Sized to maxBytes because the stream may return anything from minBytes
						// up to maxBytes.
						this.buffer_ = new ByteArray(this.maxBytes_, 0);
						System.Threading.ThreadPool.QueueUserWorkItem(this.PerformRead);
					}
					else 
					{
						throw new NotSupportedException("Attempt to call Begin() twice.");
					}
				}
			}
			
			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public ByteArray End() 
			{
                if (this.isComplete_ == false)
                {
                    // Polls in 10 second waits until completion, so End blocks for as long as the
                    // read takes.
                    do
                    {

                    }
                    while (this.WaitForCompletion(TimeSpan.FromSeconds(10.0)) == false);
                }

				// A failed read is rethrown here rather than shown as an empty array.
				if (this.error_ != null)
				{
					throw new IOException(this.error_.Message, this.error_);
				}

				return this.buffer_.SubArray(0, this.bytesRead_);
			}

            /// <summary>
            /// 
            /// </summary>
            /// <param name="context"></param>
            private void PerformRead(object context)
            {
                try
                {
                    try
                    {
                        this.bytesRead_ += this.stream_.Read(this.buffer_, 0, this.minBytes_,
                                                             this.maxBytes_, TimeSpan.MaxValue);
                    }
                    catch (Exception e)
                    {
                        StreamReadOperation.logger_.LogError("PerformRead; Caught unhandled exception: {0}", e);
                        this.error_ = e;
                    }
                }
                finally
                {
                    // Set in the finally block so waiters are always released, even when the read
                    // throws. The flag is set before the event is signalled so that a woken waiter
                    // sees it true.
                    this.isComplete_ = true;
                    this.completeEvent_.Set();

                    if (this.readCompleteHandler_ != null)
                    {
                        try
                        {
                            // Runs on the thread-pool thread after completion is signalled, so the
                            // handler may call End without blocking.
                            this.readCompleteHandler_.Invoke(this, null);
                        }
                        catch (Exception e)
                        {
                            StreamReadOperation.logger_.LogWarning("Completion handler threw exception: {0}", e);
                        }
                    }

                    // Nothing waits on the event once the operation is complete.
                    this.completeEvent_.Close();
                }
            }	

			private ByteArray buffer_;
			
			private int bytesRead_;

			private int minBytes_;

			private int maxBytes_;
			
			private IStream stream_;
			
			private EventHandler readCompleteHandler_;
			
			private bool isComplete_;
			
			private Exception error_;
			
			private object lockObject_ = new object();

			private System.Threading.ManualResetEvent completeEvent_ = new System.Threading.ManualResetEvent(false);

			private static SimpleLogger logger_ = new SimpleLogger("StreamReadOperation");
		}
	}
}
