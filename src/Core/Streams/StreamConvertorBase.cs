/*
 * Adapts a System.IO.Stream to the library's IStream shape. Read and Write block with a timeout,
 * and each direction is serialised by its own lock. BeginRead hands back a
 * FrameworkStreamReadOperation that chains framework BeginRead calls until at least minBytes
 * arrive, the stream ends or a read fails. The wrapped stream sits in stream_, which
 * StreamConvertor sets from its constructor, and OnDispose disposes it, so the convertor owns the
 * stream it was given. On the asynchronous path, callers get the operation from BeginRead, then
 * wait with WaitForCompletion or End, or react to the completion handler.
 */
using System;
using System.IO;
using System.Threading;

using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core.Streams
{
    /// <summary>Wraps <see cref="System.IO.Stream"/> class with an IStream interface</summary>
	public abstract class StreamConvertorBase : StreamBase
	{
        /// <summary>
        /// Reads contend only with other reads and writes only with other writes, so one read and
        /// one write can be under way at the same time.
        /// </summary>
        private object		readMutex_ = new object();
        private object		writeMutex_ = new object();

        /// <summary>The wrapped stream</summary>
        protected Stream    stream_;

		/// <summary>Constructor</summary>
        protected StreamConvertorBase()
        {
        }

        #region "IStream Interface Implementations"

        /// <summary>Start asynchronous read</summary>
        public override IStreamReadOperation BeginRead(int minBytes, int maxBytes, 
                                                                            EventHandler readCompleteHandler)
        {
            // Checked before an operation is created, so a disposed convertor never starts a
            // framework read.
            this.ThrowOnDisposed();

            StreamConvertorBase.FrameworkStreamReadOperation result;

            // Each call gets its own operation object with its own buffer and state, and Begin may
            // be called on that object only once.
            result = new StreamConvertorBase.FrameworkStreamReadOperation(this.stream_);
            result.Begin(minBytes, maxBytes, readCompleteHandler);

            return result;
        }


        /// <summary>Read bytes</summary>
        public override int	Read(ByteArray buffer, int index, int minCount, int maxCount,
                                                                                TimeSpan timeout)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(
                                "index", index, "index must be >= 0");
            }
            if (index + maxCount > buffer.Count)
            {
                throw new ArgumentException("buffer size too small", "buffer");
            }
            if (minCount < 0)
            {
                throw new ArgumentOutOfRangeException(
                                "minCount", minCount, "min count must be >= 0");
            }
            if (maxCount < minCount)
            {
                throw new ArgumentOutOfRangeException(
                                "maxCount", maxCount, "max count must be >= minCount");
            }
            if (timeout < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(
                                "timeout", timeout.TotalSeconds, "timeout must be 0 secs or more");
            }
            // Capped because the remaining time is later cast to int milliseconds for ReadTimeout:
            // 20 days is 1,728,000,000 ms, below int.MaxValue (about 24.8 days).
            if (timeout > TimeSpan.FromDays(20))
            {
                timeout = TimeSpan.FromDays(20);
            }

            int		bytesRead = 0,
                    newRead = 0;
            bool	failed = false;
            DateTime start = DateTime.Now;

            // If the lock cannot be had within the timeout, nothing is read and 0 is returned;
            // time spent waiting here is charged to the read budget on the first pass.
            if (Monitor.TryEnter(this.readMutex_, timeout))
            {
                try
                {
                    // Checked again once the lock is held, since the object may have been disposed
                    // while this call waited.
                    this.ThrowOnDisposed();

                    // Loops until minCount bytes are in; with minCount 0 the stream is never read
                    // and 0 is returned.
                    while(bytesRead < minCount && !failed)
                    {
                        // recalc the read timeout: only the time since the last pass is taken off
                        DateTime now = DateTime.Now;
                        // Example: with a 5 s timeout and 1 s spent waiting for the lock, the
                        // first read gets 4 s; if that read takes 3 s, the next pass gets 1 s.
                        timeout -= now - start;
                        start = now;
                        if (timeout >= TimeSpan.Zero)
                        {
                            // set the stream read timeout if possible
                            if (this.stream_.CanTimeout)
                            {
                                this.stream_.ReadTimeout = (int)timeout.TotalMilliseconds;
                            }

                            // Asks for everything up to maxCount, so one call may return more than
                            // minCount; each read lands right after the bytes already stored.
                            newRead = this.stream_.Read(
                                                buffer.Bytes, 
                                                index + bytesRead, 
                                                maxCount - bytesRead
                                                );

                            if (newRead > 0)
                            {
                                bytesRead += newRead;
                            }
                            else
                            {
                                // A zero-byte read is taken as end of stream: the loop stops and
                                // returns the bytes gathered so far, possibly fewer than minCount.
                                failed = true;
                            }
                        }
                        else
                        {
                            // The budget ran out, so the partial count is returned rather than an
                            // exception being thrown.
                            failed = true;
                        }
                    }
                }
                finally
                {
                    // Released even when the stream read throws; such exceptions reach the caller.
                    Monitor.Exit(this.readMutex_);
                }
            }

            return bytesRead;
        }


        /// <summary>Write bytes</summary>
        public override int	Write(ByteArray buffer, int index, int count, TimeSpan timeout)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "cannot be null");
            }
            if (index < 0)
            {
                throw new ArgumentException("index must be >= 0", "index");
            }
            if (index + count > buffer.Count)
            {
                throw new ArgumentException("buffer size too small", "buffer");
            }
            if (count < 0)
            {
                throw new ArgumentException("write count must be >= 0", "count");
            }
            if (timeout < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("timeout", "must be 0 secs or more");
            }
            // Same 20-day cap as in Read, which keeps the WriteTimeout cast within int range.
            if (timeout > TimeSpan.FromDays(20))
            {
                timeout = TimeSpan.FromDays(20);
            }

            int written = 0;
            DateTime start = DateTime.Now;

            // Returns 0 without writing if the write lock is not free within the timeout.
            if (Monitor.TryEnter(this.writeMutex_, timeout))
            {
                try
                {
                    this.ThrowOnDisposed();

                    // recalc the write timeout
                    timeout -= DateTime.Now - start;
                    // If waiting for the lock used up the whole budget, nothing is written and 0
                    // is returned.
                    if (timeout >= TimeSpan.Zero)
                    {
                        // set the stream write timeout if possible
                        if (this.stream_.CanTimeout)
                        {
                            this.stream_.WriteTimeout = (int)timeout.TotalMilliseconds;
                        }

                        this.stream_.Write(buffer.Bytes, index, count);
                        // Stream.Write either writes all count bytes or throws, so a normal return
                        // reports the full count.
                        written = count;
                    }
                }
                finally
                {
                    Monitor.Exit(this.writeMutex_);
                }
            }

            return written;
        }

        #endregion

        /// <summary>Clean up</summary>
        protected override void OnDispose()
        {
            if (this.stream_ != null)
            {
                // The wrapped stream is disposed with the convertor, so a stream handed to
                // StreamConvertor is not usable after the convertor is disposed.
                this.stream_.Dispose();
            }
        }




        /// <summary>Wrap an asynchronous read operation which wraps a System.IO.Stream read method</summary>
        internal class FrameworkStreamReadOperation : IStreamReadOperation, IAsyncOperation
        {
            // data members
            private static Logger	logger_ = new Logger();
            /// <summary>
            /// Allocated in Begin with maxBytes capacity; once it is non-null, Begin has run.
            /// </summary>
            private ByteArray		buffer_;
            /// <summary>
            /// Guards Begin and StartRead so asyncResult_ is replaced under the lock;
            /// WaitForCompletion also holds it while waiting on the current handle.
            /// </summary>
            private object			lockObject_ = new object();

            // the stream being read from
            private Stream			stream_;

            // state information used by the methods
            private int			    bytesRead_;
            /// <summary>
            /// Reads keep being chained until bytesRead_ reaches minBytes_, and maxBytes_ bounds
            /// the total written into buffer_.
            /// </summary>
            private int			    minBytes_;
            private int			    maxBytes_;

            // completion
            private EventHandler	readCompleteHandler_;
            /// <summary>
            /// Result of the latest framework BeginRead; it is replaced each time a further read is
            /// chained, so waiters must read it afresh.
            /// </summary>
            private IAsyncResult    asyncResult_;
            /// <summary>
            /// Set only by Complete: when enough data has arrived, when the stream ends or when a
            /// read fails. End and WaitForCompletion poll it.
            /// </summary>
            private bool			isComplete_;
            /// <summary>
            /// Exception from EndRead or from chaining a read; End rethrows it wrapped in an
            /// IOException.
            /// </summary>
            private Exception		error_;

            /// <summary>Constructor</summary>
            public FrameworkStreamReadOperation(Stream stream)
            {
                this.stream_ = stream;
            }


            /// <summary>Wait for the completion of the operation.</summary>
            public bool WaitForCompletion(TimeSpan timeout)
            {
                // asyncResult_ is set only by StartRead, so null means the operation was never
                // begun.
                if (this.asyncResult_ == null)
                {
                    throw new InvalidOperationException("Begin must be called first.");
                }

                DateTime slotEnd = DateTime.Now.Add(timeout);
                TimeSpan timeLeft;

                // Loops because a chained read swaps in a new asyncResult_: the old handle signals
                // when the partial read finishes, and the next pass waits on the newer one. A zero
                // or negative timeout returns the current state at once.
                while(!this.isComplete_ && DateTime.Now < slotEnd)
                {
                    timeLeft = slotEnd - DateTime.Now;
                    if (timeLeft >= TimeSpan.Zero)
                    {
                        lock(this.lockObject_)
                        {
                            this.asyncResult_.AsyncWaitHandle.WaitOne(timeLeft, false);
                        }
                    }
                }

                // False means the timeout passed first; the read may still finish later.
                return this.isComplete_;
            }


            /// <summary>Start the read operation</summary>
            public void Begin(int minBytes, int maxBytes, EventHandler completionHandler)
            {
                lock(this.lockObject_)
                {
                    if (this.buffer_ == null)
                    {
                        this.bytesRead_ = 0;
                        this.minBytes_ = minBytes;
                        this.maxBytes_ = maxBytes;
                        this.readCompleteHandler_ = completionHandler;
                        this.buffer_ = new ByteArray(maxBytes, 0);

                        // The lock is still held here, and a read that completes synchronously
                        // runs OnReadComplete on this thread before Begin returns.
                        this.StartRead();
                    }
                    else
                    {
                        throw new System.NotSupportedException("Attempt to call Begin() twice.");
                    }
                }
            }

            /// <summary>Wait for the read operation to complete and return the read data</summary>
            public ByteArray End()
            {
                // Polls in 10-second slices, so End blocks until the read finishes, with no
                // overall timeout.
                while (!this.isComplete_)
                {
                    // wait indefinitely for completion (or our undoing)
                    this.WaitForCompletion(TimeSpan.FromSeconds(10));
                }

                // Only the bytes actually read are returned, which may be fewer than minBytes
                // after end of stream; a failed read is rethrown.
                if (this.error_ != null)
                {
                    // The original exception is kept as the inner exception.
                    throw new IOException(this.error_.Message, this.error_);
                }

                return this.buffer_.SubArray(0, this.bytesRead_);
            }

            /// <summary>Callback for completion of framework asynchronous read</summary>
            private void OnReadComplete(IAsyncResult result)
            {
                int bytesRead;
                // Set once a further read is under way; its own callback then fires the handler.
                bool restarted = false;

                try
                {
                    // Any error from the framework read is thrown here; the outer catch records it
                    // and completes the operation.
                    bytesRead = this.stream_.EndRead(result);

                    if (bytesRead > 0)
                    {
                        this.bytesRead_ += bytesRead;

                        // Example: with minBytes 10 and maxBytes 64, a first read of 4 bytes
                        // chains a read of up to 60 more at offset 4; if that brings 8, the total
                        // of 12 completes the operation.
                        if (this.bytesRead_ < this.minBytes_)
                        {
                            // only got some out of the stream, so read some mode
                            try
                            {
                                this.StartRead();
                                // Set only after StartRead returns, which leaves the handler to
                                // the chained read's callback.
                                restarted = true;
                            }
                            catch(Exception e)
                            {
                                // If a further read cannot be started, the operation completes
                                // with that error; the bytes already read stay in buffer_.
                                this.error_ = e;
                                this.Complete();
                            }
                        }
                        else
                        {
                            // read min or more
                            this.Complete();
                        }
                    }
                    else
                    {
                        // no data read - assume EOF on this (possibly only locally running) stream
                        this.Complete();
                    }
                }
                catch(Exception e)
                {
                    // an exception reading, so done
                    this.error_ = e;
                    this.Complete();
                }
                finally
                {
                    // The handler fires once, from the callback of the last read, and only if the
                    // operation is complete.
                    if (!restarted && this.isComplete_ && this.readCompleteHandler_ != null)
                    {
                        // A synchronously completed read runs this callback inside the BeginRead
                        // call made by StartRead, with lockObject_ held and Begin possibly not yet
                        // returned, so the handler is moved to the thread pool instead.
                        if (result.CompletedSynchronously)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(this.ExecuteHandler), null);
                        }
                        else
                        {
                            this.ExecuteHandler(null);
                        }
                    }
                }
            }

            /// <summary>Start an asynchronous framework read</summary>
            private void StartRead()
            {
                lock(this.lockObject_)
                {
                    this.asyncResult_ = stream_.BeginRead(
                                            buffer_.Bytes, 
                                            this.bytesRead_, 
                                            this.maxBytes_ - this.bytesRead_,
                                            new AsyncCallback(this.OnReadComplete),
                                            null
                                            );
                }
            }

            /// <summary>set the read operation as complete</summary>
            private void Complete()
            {
                this.isComplete_ = true;
            }

            /// <summary>Execute the completion handler delegate and cope with any exceptions</summary>
            private void ExecuteHandler(object state)
            {
                try
                {
                    // Called with this operation as sender and null event arguments; the handler
                    // can call End to fetch the data or the error.
                    this.readCompleteHandler_(this, null);
                }
                catch(Exception ex)
                {
                    // Failures in the handler and in logging are both swallowed, so neither
                    // escapes the thread-pool or callback thread.
                    try
                    {
                        logger_.LogWarning("Completion handler threw exception: {0}", ex);
                    }
                    catch
                    {
                    }
                }
            }

        }

    }

    /// <summary>Implementation of a class which wraps a given stream class with an IStream interface</summary>
    public class StreamConvertor : StreamConvertorBase
    {
        /// <summary>Constructor</summary>
        public StreamConvertor(Stream stream)
        {
            // From here on the convertor owns the stream and disposes it in OnDispose.
            stream_ = stream;
        }
    }
}
