using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core.Streams
{
    /// <summary>
    /// An implementation of the .NET framework stream type for writing to/reading from an <see cref="IStream"/> object.
    /// </summary>
    /// <remarks>
    /// <para>A .NET framework stream is an abstraction of a data channel that handles reading from and writing to a sequence of bytes.
    /// The <see cref="IStream"/> interface is very similar, but additionally declares methods for sending and receiving
    /// a run-length encoded packet of data over an underlying communication channel.</para>
    /// 
    /// <para><b>Thread Safety</b></para>
    /// <para>This class is thread safe.</para>
    /// </remarks>
    /// <example>
    /// The following code describes a simple loop-back, where incoming data from a connected TCP socket is
    /// echoed back to the same socket.
    /// 
    /// <code>
    /// using System;
    /// using System.Net;
    /// using System.Net.Sockets;
    /// using Galsabex.Payments.Core.Streams;
    /// 
    /// class Example
    /// {
    ///     static void Main(string[] args)
    ///     {
    ///         TcpListener listener = null;
    /// 
    ///         try
    ///         {
    ///             listener = new TcpListener(IPAddress.Any, 1234);
    ///             listener.Start();
    ///             Console.WriteLine("Echoing socket waiting for connection on port 1234");
    /// 
    ///             Socket socket = listener.AcceptSocket();
    ///             Console.WriteLine("Connection accepted from " + socket.RemoteEndPoint);
    ///             
    ///             SocketStream socketStream = new SocketStream(socket);
    ///             FrameworkStream serviceStream = new FrameworkStream(socketStream);
    ///             byte[] buff = new byte[1024];
    /// 
    ///             while (true)
    ///             {
    ///                 int readCount = serviceStream.Read(buff, 0, buff.Length);
    ///                 serviceStream.Write(buff, 0, readCount);
    ///             }
    ///         }
    ///         catch (IOException e)
    ///         {
    ///             Console.WriteLine(e.Message);
    ///         }
    ///         finally 
    ///         {
    ///             if (listener != null)
    ///                 listener.Stop();
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    public class FrameworkStream : Stream
    {
        /// <summary>
        /// closed_ is read and written only under lockObject_.
        /// </summary>
        private bool closed_;
        private bool disposeOnClose_;
        private IStream stream_;
        private object lockObject_ = new object();
        /// <summary>
        /// TimeSpan.MaxValue means no limit; it is also what a negative timeout setting maps to.
        /// </summary>
        private TimeSpan readTimeout_ = TimeSpan.MaxValue;
        private TimeSpan writeTimeout_ = TimeSpan.MaxValue;

        #region Nested Types

        /// <summary>
        /// IAsyncResult for one BeginRead call. It starts the IStream read at construction and
        /// finishes when the IStream calls OnReadComplete. Failures are logged, and End rethrows
        /// them as an IOException.
        /// </summary>
        internal class StreamReadOperation : IAsyncResult
        {
            private static Logger logger_ = new Logger();


            IStream                 stream_;

            byte[]                  buffer_;
            
            int                     offset_;
            
            int                     count_;
            
            AsyncCallback           callback_;
            
            object                  state_;
            
            int                     bytesRead_;
            
            IStreamReadOperation    readOp_;
            
            bool                    isComplete_;
            
            Exception               error_;
            
            ManualResetEvent        event_;

            object                  lockObject_ = new object();

            /// <summary>
            /// Every parameter is stored before the read starts, because OnReadComplete writes into
            /// buffer_ at offset_ and calls callback_.
            /// </summary>
            public StreamReadOperation(IStream stream, byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                stream_ = stream;
                buffer_ = buffer;
                offset_ = offset;
                count_ = count;
                callback_ = callback;
                state_ = state;

                // Uses the same 1 and count arguments as the synchronous Read below.
                // OnReadComplete takes the operation from its sender rather than from readOp_, so
                // it does not depend on this assignment having happened yet.
                readOp_ = stream_.BeginRead(1, count_, new EventHandler(OnReadComplete));
            }

            public object AsyncState
            {
                get { return state_; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return GetEvent(); }
            }

            public bool CompletedSynchronously
            {
                // Always false, even when the read finished before BeginRead returned.
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return isComplete_; }
            }

            /// <summary>
            /// Blocks until completion with no overall limit; the 10-second slices only bound each
            /// single wait. Throws an IOException when the read failed.
            /// </summary>
            public int End()
            {
                if (!isComplete_)
                {
                    while (!WaitForCompletion(TimeSpan.FromSeconds(10)))
                        ;
                }

                if (error_ != null)
                    throw new IOException(error_.Message, error_);

                return bytesRead_;
            }

            private void OnReadComplete(object sender, EventArgs args)
            {
                try
                {
                    try
                    {
                        IStreamReadOperation op = (IStreamReadOperation)sender;
                        ByteArray buffer = op.End();

                        // Copies buffer.Count bytes into the caller's buffer, starting at offset_.
                        buffer.CopyTo(buffer_, offset_);
                        bytesRead_ = buffer.Count;
                    }
                    catch (Exception e)
                    {
                        logger_.LogWarning("Unexpected exception during read completion - {0}", e);
                        error_ = e;
                    }
                }
                finally
                {
                    // This runs even when the read failed, so End and AsyncWaitHandle are always
                    // released. isComplete_ is set before the event, so an event created later by
                    // GetEvent starts out signalled; one is set here only if a waiter made it.
                    isComplete_ = true;
                    lock (lockObject_)
                    {
                        if (event_ != null)
                            event_.Set();
                    }

                    if (callback_ != null)
                    {
                        // A throwing callback is logged and swallowed so that it does not
                        // propagate into the IStream's completion path.
                        try
                        {
                            callback_(this);
                        }
                        catch (Exception e)
                        {
                            logger_.LogWarning("Completion callback handler threw exception: {0}", e);
                        }
                    }
                }
            }
        
            /// <summary>
            /// Waits until the read completes or the timeout elapses, rechecking the flag after
            /// each wake. Returns whether the read completed.
            /// </summary>
            private bool WaitForCompletion(TimeSpan timeout)
            {
                DateTime endTime = DateTime.Now.Add(timeout);

                while (!isComplete_ && DateTime.Now < endTime)
                {
                    TimeSpan timeLimit = endTime - DateTime.Now;

                    // WaitOne rejects negative timeouts, and the clock can pass endTime between
                    // the loop test and this line.
                    if (timeLimit >= TimeSpan.Zero)
                    {
                        try
                        {
                            // Exceptions from the wait are ignored; the loop then re-tests
                            // isComplete_ and the deadline.
                            GetEvent().WaitOne(timeLimit, false);
                        }
                        catch
                        {
                            // Ignore
                        }
                    }
                }

                return isComplete_;
            }

            private ManualResetEvent GetEvent()
            {
                // Lazy creation under the lock ensures a single event per operation, created
                // already set if the read has finished.
                lock (lockObject_)
                {
                    if (event_ == null)
                    {
                        event_ = new ManualResetEvent(isComplete_);
                    }

                    return event_;
                }
            }
        
        }

        #endregion


        /// <summary>
        /// Initializes a new <see cref="FrameworkStream "/> using the specified stream.
        /// </summary>
        /// <param name="stream">The <see cref="IStream"/> providing I/O services.</param>
        public FrameworkStream(IStream stream)
        {
            // With this constructor, the IStream is not disposed on Close.
            stream_ = stream;
        }

        /// <summary>
        /// Initializes a new <see cref="FrameworkStream "/> using the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="disposeStreamOnClose">Indicates whether provided stream should be closed/disposed when this 
        /// <see cref="FrameworkStream"/> is closed.</param>
        public FrameworkStream(IStream stream, bool disposeStreamOnClose)
        {
            // When disposeStreamOnClose is true, this object owns the IStream and disposes it on
            // Close.
            stream_ = stream;
            disposeOnClose_ = disposeStreamOnClose;
        }


        #region Stream Members

        /// <summary>
        /// Always returns <B>true</B>.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns <B>false</B>.
        /// </summary>
        public override bool CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns <B>true</B>.
        /// </summary>
        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns <B>true</B>.
        /// </summary>
        public override bool CanTimeout
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds to wait before a call to the read method times out.
        /// </summary>
        public override int ReadTimeout
        {
            get { return readTimeout_ == TimeSpan.MaxValue ? Timeout.Infinite : (int)readTimeout_.TotalMilliseconds; }
            set
            {
                // Negative values, such as Timeout.Infinite (-1), become TimeSpan.MaxValue,
                // meaning no limit; zero stays zero.
                readTimeout_ = TimeSpan.FromMilliseconds(value);
                
                if (readTimeout_ < TimeSpan.Zero)
                    readTimeout_ = TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds to wait before a call to the write method times out.
        /// </summary>
        public override int WriteTimeout
        {
            get { return writeTimeout_ == TimeSpan.MaxValue ? Timeout.Infinite : (int)writeTimeout_.TotalMilliseconds; }
            set
            {
                // Same mapping as ReadTimeout: a negative value means no limit.
                writeTimeout_ = TimeSpan.FromMilliseconds(value);

                if (writeTimeout_ < TimeSpan.Zero)
                    writeTimeout_ = TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// No-ops.
        /// </summary>
        public override void Flush()
        {
            // Nop
        }

        /// <summary>
        /// Closes the current stream and frees any allocated resources.
        /// </summary>
        public override void Close()
        {
            // Close is idempotent. Only the first call closes the base stream and, when
            // disposeOnClose_ is set, disposes the IStream.
            lock (lockObject_)
            {
                if (!closed_)
                {
                    base.Close();
                    closed_ = true;

                    if (disposeOnClose_)
                    {
                        stream_.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Begin an asynchronous read operation.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count -1) replaced by the bytes read from the current source </param>
        /// <param name="offset">The place in the buffer at which to begin writing.</param>
        /// <param name="count">The maximum number of bytes to read. Fewer bytes are read if there are insufficient bytes left in the stream.</param>
        /// <returns>An IAsyncResult that references the asynchronous read.</returns>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            lock (lockObject_)
            {
                if (closed_)
                    throw new ObjectDisposedException(GetType().Name);
            }

            // Each call creates an independent operation; nothing limits how many reads are
            // outstanding at once.
            return new StreamReadOperation(stream_, buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Waits for the pending asynchronous read to complete.
        /// </summary>
        /// <param name="asyncResult">The reference to the pending asynchronous request to finish.</param>
        /// <returns>The number of bytes read from the stream, between zero (0) and the number of bytes you requested.</returns>
        public override int EndRead(IAsyncResult asyncResult)
        {
            // asyncResult must come from this class's BeginRead; any other IAsyncResult throws
            // InvalidCastException.
            return ((StreamReadOperation)asyncResult).End();
        }

        /// <summary>
        /// Reads from the current stream.
        /// </summary>
        /// <param name="buffer">A byte array. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count – 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The byte offset in array at which the read bytes will be placed.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>The actual number of bytes requested and read.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (lockObject_)
            {
                if (closed_)
                    throw new ObjectDisposedException(GetType().Name);
            }

            // Attempt to read the initial count bytes of the packet. Throw exception if timeout occurs.
            return stream_.Read(new ByteArray(buffer, false), offset, 1, count, readTimeout_);
        }

        /// <summary>
        /// Begin an asynchronous write operation. 
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <returns>An IAsyncResult that represents the asynchronous write, which could still be pending.</returns>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            lock (lockObject_)
            {
                if (closed_)
                    throw new ObjectDisposedException(GetType().Name);
            }

            // The base Stream implementation runs the synchronous Write below asynchronously, so
            // writeTimeout_ applies there too.
            return base.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Writes data to stream.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (lockObject_)
            {
                if (closed_)
                    throw new ObjectDisposedException(GetType().Name);
            }

            // Write entire contents of buffer as a single packet. Throw exception if timeout occurs.
            if (stream_.Write(new ByteArray(buffer, false), offset, count, writeTimeout_) != count)
                throw new IOException("FrameworkStream write timed out");
        }

        /// <summary>
        /// Throws <see cref="NotSupportedException"/>.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("FrameworkStream seek not supported");
        }

        /// <summary>
        /// Throws <see cref="NotSupportedException"/>.
        /// </summary>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("FrameworkStream set length not supported");
        }

        /// <summary>
        /// Throws <see cref="NotSupportedException"/>.
        /// </summary>
        public override long Length
        {
            get { throw new NotSupportedException("FrameworkStream length not supported"); }
        }

        /// <summary>
        /// Throws <see cref="NotSupportedException"/>.
        /// </summary>
        public override long Position
        {
            get
            {
                throw new NotSupportedException("FrameworkStream positioning not supported");
            }
            set
            {
                throw new NotSupportedException("FrameworkStream positioning not supported");
            }
        }

        #endregion
    }

}
