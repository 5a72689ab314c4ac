using System;

namespace Galsabex.Payments.Core.Testing
{
    /// <summary>
    /// Throws a configurable exception on demand, either a set number of times or at random.
    /// </summary>
    public class ExceptionSimulator
    {
        /// <summary>
        /// By default every simulated failure is an ApplicationException with a fixed message.
        /// </summary>
        public ExceptionSimulator() : this(new ApplicationException("Simulated Exception"))
        {
        }

        public ExceptionSimulator(Exception exception)
        {
            exception_ = exception;
        }


        /// <summary>
        /// Start the simulator which will cause 'exceptionCount' subsequent calls to
        /// 'Simulate' to throw an exception.
        /// </summary>
        /// <param name="exceptionCount"></param>
        public void Enable(int exceptionCount)
        {
            lock(lockObject_)
            {
                // This does not clear random_, so a simulator switched to random mode stays random
                // until Disable is called.
                exceptionCount_ = exceptionCount;
            }
        }

        /// <summary>
        /// Start the random number simulator which will cause calls to 'Simulate' to throw
        /// an exception based on the specified change.
        /// </summary>
        /// <param name="exceptionChance">probability of an exception being thrown -
        /// where 1 always throws and 0.5 will throw on average 50% of the time</param>
        public void Enable(double exceptionChance)
        {
            lock(lockObject_)
            {
                // Random mode takes precedence over any remaining count in Simulate.
                random_           = true;
                // NextDouble returns a value in [0, 1), so 1 always throws, 0 never throws, and
                // 0.25 throws about one call in four.
                exceptionChance_  = exceptionChance;
            }

        }

        /// <summary>
        /// Stop the simulator so that calls to 'Simulate' no longer throw an exception.
        /// </summary>
        public void Disable()
        {
            lock(lockObject_)
            {
                random_          = false;
                exceptionCount_  = 0;
            }
        }

        /// <summary>
        /// Return the exception that will be thrown.  This exception can be configured.
        /// </summary>
        public Exception ThrownException
        {
            get
            {
                return exception_;
            }
            set
            {
                exception_ = value;
            }
        }


        public void Simulate()
        {
            // Random is not thread-safe, and the count is read-modify-write, so both run under the
            // lock.
            lock(lockObject_)
            {
                if (random_)
                {
                    if (randomiser_.NextDouble() < exceptionChance_)
                    {
                        throw exception_;
                    }
                }
                else if (exceptionCount_ > 0)
                {
                    // With a count of 3, exactly the next three calls throw and the fourth does
                    // not; a negative count never throws.
                    --exceptionCount_;
                    if (exceptionCount_ >= 0)
                    {
                        throw exception_;
                    }
                }
            }
        }

        // Fields
        private bool  random_            = false;
        private double exceptionChance_  = 0;

        private int   exceptionCount_    = 0;
        private Exception exception_     = new ApplicationException("Simulated Exception");

        private Random randomiser_       = new Random();
        private Object lockObject_       = new Object();
    }
}
