using System;
using System.Collections;
using System.Threading;

namespace Galsabex.Payments.Core
{
    /// <summary>
    /// A thread-safe first-in first-out queue of objects. Any number of threads may enqueue and
    /// dequeue at once.
    /// </summary>
    internal class SafeQueue : IDisposable
    {
        /// <summary>
        /// Add an item to the end of the queue and wake one waiting Dequeue.
        /// </summary>
        public void Enqueue(object item)
        {
            lock (queue_)
            {
                queue_.Enqueue(item);
                Monitor.Pulse(queue_);
            }
        }

        /// <summary>
        /// Take the item at the head of the queue, waiting up to timeout for one to arrive.
        /// </summary>
        /// <returns>The item, or null when nothing arrived in time.</returns>
        public object Dequeue(TimeSpan timeout)
        {
            DateTime endTime = DateTime.Now.Add(timeout);
            lock (queue_)
            {
                while (queue_.Count == 0)
                {
                    TimeSpan remaining = endTime - DateTime.Now;
                    if (remaining <= TimeSpan.Zero || !Monitor.Wait(queue_, remaining))
                    {
                        if (queue_.Count == 0)
                            return null;
                    }
                }
                return queue_.Dequeue();
            }
        }

        /// <summary>
        /// Discard the queued items. Call only once no thread uses the queue any longer.
        /// </summary>
        public void Dispose()
        {
            lock (queue_)
            {
                queue_.Clear();
            }
        }

        // ------ FIELDS ------

        private Queue queue_ = new Queue();
    }

    /// <summary>
    /// The queue used by TaskPoolCE and the terminal sessions; the same queue as SafeQueue.
    /// </summary>
    internal class SafeQueueCE : SafeQueue
    {
    }
}
