/*
 * Exercises the two queue types and the two task pools: queue order and a timed-out empty dequeue,
 * a blocked dequeue woken by another thread's enqueue, and pools that keep running scheduled work
 * after one task throws. Every wait is bounded, so a hang fails the test rather than stalling it.
 */
using System;
using System.Threading;
using Galsabex.Payments.Core;
using Xunit;

namespace Galsabex.Payments.Tests.Core
{
	public class QueueAndPoolTests
	{
		[Fact]
		public void QueueKeepsOrderAndTimesOutEmpty()
		{
			SafeQueueCE queue = new SafeQueueCE();
			queue.Enqueue("a");
			queue.Enqueue("b");
			Assert.Equal("a", queue.Dequeue(TimeSpan.FromSeconds(1)));
			Assert.Equal("b", queue.Dequeue(TimeSpan.FromSeconds(1)));

			DateTime start = DateTime.Now;
			Assert.Null(queue.Dequeue(TimeSpan.FromMilliseconds(200)));
			// The 150 ms bound sits below the 200 ms requested to allow for clock granularity, yet
			// still shows the call waited instead of returning null at once.
			Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(150));
		}

		[Fact]
		public void WaitingDequeueWakesOnEnqueue()
		{
			SafeQueue queue = new SafeQueue();
			Thread producer = new Thread(() => { Thread.Sleep(200); queue.Enqueue(42); });
			producer.Start();
			DateTime start = DateTime.Now;
			Assert.Equal(42, queue.Dequeue(TimeSpan.FromSeconds(10)));
			Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(5));
			producer.Join();
			queue.Dispose();
		}

		[Fact]
		public void BothPoolsRunScheduledTasks()
		{
			TaskPool pool = new TaskPool(2, "Test");
			TaskPoolCE poolCE = new TaskPoolCE(2);
			// Eight signals are four from each pool; the throwing task signals nothing, so the
			// count completes only if the pool kept running after it.
			CountdownEvent done = new CountdownEvent(8);
			// A failing task does not stop the pool.
			pool.ScheduleTask(() => { throw new InvalidOperationException(); });
			for (int i = 0; i < 4; i++)
			{
				pool.ScheduleTask(() => done.Signal());
				poolCE.ScheduleTask(() => done.Signal());
			}
			Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
			Assert.True(pool.Dispose(TimeSpan.FromSeconds(5)));
			poolCE.Dispose();
		}
	}
}
