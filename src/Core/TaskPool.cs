using System;
using System.Threading;
using System.Collections;

using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core
{
    /// <summary>
    /// A TaskPool contains a set of threads that execute the tasks that are
    /// sent to it.
    /// </summary>
    public class TaskPool : IDisposable
    {
        /// <summary>
        /// Create a TaskPool with a specific number of threads.
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool</param>
        public TaskPool(int concurrency)
        {
            // Threads are named without a suffix and run as background threads, so they never keep
            // the process alive on their own.
            CreateThreads(concurrency, true, "");
        }

        /// <summary>
        /// Create a TaskPool with a specific number of threads and specify whether they are background
        /// threads or not (non-background threads will keep the process alive if they are executing).
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool </param>
        /// <param name="useBackgroundThreads"> Specify background mode for the thread pool threads</param>
        public TaskPool(int concurrency, bool useBackgroundThreads)
        {
            CreateThreads(concurrency, useBackgroundThreads, "");
        }

        /// <summary>
        /// Create a TaskPool with a specific number of threads and use the specified name in
        /// the thread name.
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool </param>
        /// <param name="taskName"> The name to apply to the threads </param>
        public TaskPool(int concurrency, string taskName)
        {
            CreateThreads(concurrency, true, taskName);
        }

        /// <summary>
        /// Create a TaskPool with a specific number of threads, use the specified name in
        /// the thread name and specify whether they are background
        /// threads or not (non-background threads will keep the process alive if they are executing).
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool </param>
        /// <param name="useBackgroundThreads"> Specify background mode for the thread pool threads</param>
        /// <param name="taskName"> The name to apply to the threads </param>
        public TaskPool(int concurrency, bool useBackgroundThreads, string taskName)
        {
            CreateThreads(concurrency, useBackgroundThreads, taskName);
        }

        /// <summary>
        /// Create the set of threads that this task pool will use.
        /// </summary>
        /// <param name="concurrency"> The size of the TaskPool </param>
        /// <param name="useBackgroundThreads"> Specify background mode for the thread pool threads</param>
        /// <param name="taskName"> The name to apply to the threads </param>
        private void CreateThreads(int concurrency, bool useBackgroundThreads, string taskName)
        {
            // Create the specified number of threads
            for (int i = 0; i < concurrency; i++)
            {
                // Each thread starts at once and polls the queue; a concurrency of zero or less
                // creates no threads, and queued tasks then never run.
                Thread thread = new Thread(new ThreadStart(ThreadMain));
                thread.IsBackground = useBackgroundThreads;
                // An empty name gives names like "TaskPool-0"; a name such as "Orders" gives
                // "TaskPool-0-Orders".
                if (taskName != "")
                {
                    thread.Name = "TaskPool-" + i.ToString() + "-" + taskName;
                }
                else
                {
                    thread.Name = "TaskPool-" + i.ToString();
                }

                // Save the thread details
                threads_.Add(thread);
                thread.Start();
            }
        }


        /// <summary>
        /// Dispose of the TaskPool.  This will allow the threads to finish normally.  No more
        /// TaskItems may be queued at this point (an exception will be thrown if you try).
        /// </summary>
        public void Dispose()
        {
            // Nothing waits here: each worker sees the flag at most about one dequeue timeout (1
            // second) later, after its current task returns.
            stopping_ = true;

            //Note that we can't directly dispose of the thread pool objects because
            //the thread pool thread may still be using them.  Instead we wait for the
            //threads to stop and then the garbage collector will conveniently take
            //care of finalizing the objects.
        }

        /// <summary>
        /// Dispose of the TaskPool and wait a specified period for the threads to finish.
        /// </summary>
        /// <param name="waitTime"> How long to wait for threads to finish. </param>
        public bool Dispose(TimeSpan waitTime)
        {
            //Tell the threads to stop
            stopping_ = true;

            // The deadline is checked only after each full pass, and each pass can take up to 250
            // ms per thread, so with 4 busy threads one pass is about 1 second and the total wait
            // can exceed waitTime.
            DateTime endTime = DateTime.Now.Add(waitTime);

            bool allStopped;
            do
            {
                allStopped = true;
                foreach (Thread thread in threads_)
                {
                    //Join returns false if the thread did not finish
                    if (thread.Join(TimeSpan.FromMilliseconds(250)) == false)
                    {
                        allStopped = false;
                    }
                }
            } while (allStopped != true && DateTime.Now <= endTime);

            // A last short join per thread runs only to log the names of the threads still
            // running; it does not change the result.
            if (allStopped != true)
            {
                foreach (Thread thread in threads_)
                {
                    //Join returns false if the thread did not finish - give it a little more time
                    if (thread.Join(TimeSpan.FromMilliseconds(10)) == false)
                    {
                        this.log_.LogError("Thread '{0}' did not stop in the allotted time", thread.Name);
                    }
                }
            }
            //Only dispose of the queue if it is safe so (i.e. all threads have stopped).  We
            //don't want to discard threads that are still running because they may access the
            //mutex and cause an exception.
            else
            {
                // The queue is disposed only when every thread has joined, since a running worker
                // may still be inside Dequeue.
                queue_.Dispose();
            }

            // False means at least one worker was still running at the deadline and the queue was
            // left undisposed.
            return allStopped;
        }

        /// <summary>
        /// Schedule a task to be executed by the TaskPool.
        /// </summary>
        /// <param name="task"> The task to be executed
        /// 
        /// This method can be called by one or more threads and can thus be used as a
        /// means for one thread to pass a task for another thread to execute.
        /// </param>
        public void ScheduleTask(TaskProcessor task)
        {
            // The cast in ThreadMain requires every queued item to be a TaskProcessor; a null task
            // is dequeued and skipped, the same as a timeout.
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
                // The flag is read once per loop, so a task already taken from the queue still
                // runs to completion after stopping is set.
                while (stopping_ == false)
                {
                    // Get the next task and execute it.  We will timeout after 1 second
                    // so that we can check the stopping flag.
                    TaskProcessor task = (TaskProcessor)queue_.Dequeue(TimeSpan.FromSeconds(1));

                    if (task != null)
                    {
                        // Task failures are logged and the loop carries on, so one bad task never
                        // shrinks the pool.
                        try
                        {
                            // Do the actual work.
                            task.Invoke();
                        }
                        catch(Exception exception)
                        {
                            // Swallow all exceptions
                            this.log_.LogError("TaskPool {0} exception - {1}", Thread.CurrentThread.Name, exception);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only failures outside a task reach here, such as from Dequeue; that thread ends
                // and the pool runs with one fewer worker.
                try
                {
                    // Log the exception
                    this.log_.LogSevere("ThreadMain: Caught unhandled exception. The thread will finish: {0}", e);
                }
                catch
                {
                    // There is nothing more we can do - the exception buck stops here
                }
            }
        }

        // ------ FIELDS ------

        private bool stopping_ = false;
        private ArrayList threads_ = new ArrayList();
        private SafeQueue queue_ = new SafeQueue();

        private Logger log_ = new Logger();
    }
}
