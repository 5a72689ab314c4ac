using System;
using System.Threading;
using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core
{
    /// <summary>
    /// A TaskPool contains a set of threads that execute the tasks that
    /// are sent to it.
    /// </summary>
    public class TaskPoolCE: IDisposable
    {
        /// <summary>
        /// Create a TaskPool with a specific number of threads.
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool</param>
        public TaskPoolCE(int concurrency)
        {
            // These threads keep their default foreground setting and names, so any still running
            // keep the process alive until they see the stopping flag.
            CreateThreads(concurrency);
        }

        /// <summary>
        /// Create the set of threads that this task pool will use.
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool </param>
        private void CreateThreads(int concurrency)
        {
            // Create the specified number of threads
            for (int i = 0; i < concurrency; i++)
            {
                // No reference to the thread is kept, so this pool cannot join its threads or wait
                // for them on dispose.
                Thread thread = new Thread(new ThreadStart(ThreadMain));
                thread.Start();
            }
        }


        /// <summary>
        /// Dispose of the TaskPoolCE.  This will allow the threads to finish normally.  No more
        /// TaskItems may be queued at this point (an exception will be thrown if you try).
        /// </summary>
        public void Dispose()
        {
            // Workers stop within about one dequeue timeout once their current task returns; the
            // queue is never disposed here.
            stopping_ = true;

            //Note that we can't directly dispose of the thread pool objects because
            //the thread pool thread may still be using them.  Instead we wait for the
            //threads to stop and then the garbage collector will conveniently take
            //care of finalizing the objects.
        }

        /// <summary>
        /// Schedule a task to be executed by the TaskPoolCE.
        /// </summary>
        /// <param name="task"> The task to be executed
        /// 
        /// This method can be called by one or more threads and can thus be used as a
        /// means for one thread to pass a task for another thread to execute.
        /// </param>
        public void ScheduleTask(TaskProcessor task)
        {
            queue_.Enqueue(task);
        }

        // ------ PRIVATE METHODS ------

        /// <summary>
        /// This is the main loop for the worker threads.  They continually try to de-queue a task
        /// and execute it.
        /// </summary>
        private void ThreadMain()
        {
            try
            {
                // A task already dequeued still runs after stopping is set.
                while (stopping_ == false)
                {
                    // Get the next task and execute it.  We will timeout after 1 second
                    // so that we can check the stopping flag.
                    TaskProcessor task = (TaskProcessor)queue_.Dequeue(TimeSpan.FromSeconds(1));

                    // Null is what a timed-out dequeue returns, and a null task is handled the
                    // same way.
                    if (task != null)
                    {
                        // Task failures are logged and the loop continues, so the worker survives
                        // a failing task.
                        try
                        {
                            // Do the actual work.
                            task.Invoke();
                        }
                        catch(Exception exception)
                        {
                            // Swallow all exceptions
                            log_.LogError("TaskPoolCE exception - {0}", exception);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only by failures outside a task; this worker then exits for good.
                try
                {
                    // Log the exception
                    log_.LogSevere("ThreadMain: Caught unhandled exception. The thread will finish: {0}", e);
                }
                catch
                {
                    // There is nothing more we can do - the exception buck stops here
                }
            }
        }

        // ------ FIELDS ------

        private bool stopping_ = false;
        private SafeQueueCE queue_ = new SafeQueueCE();

        /// <summary>
        /// The logger is static, so it is shared by every TaskPoolCE instance.
        /// </summary>
        private static SimpleLogger log_ = new SimpleLogger();
    }
}
