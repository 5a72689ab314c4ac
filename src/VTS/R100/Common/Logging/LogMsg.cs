using System;

namespace Galsabex.Payments.VTS.R100.Common.Logging
{
    /// <summary>
    /// Constructs log message text for an exception.
    /// 
    /// Processes up to 5 levels of nested exceptions for an exception.
    /// </summary>
    public static class LogMsg
    {
        /// <summary>
        /// Null input yields a fixed message. Otherwise the outer exception and up to four inner
        /// ones are listed, each inner one on its own "Inner exception:" line. If the chain is
        /// longer, the base exception is appended. With a chain of seven, the first five and the
        /// seventh are reported and the sixth is left out.
        /// </summary>
        public static string Create(Exception ex)
        {
            bool keepGoing;    // controls whether we continue processing
            string msg;        // return value

            // base exception is the original cause of the first exception thrown.  It is tracked so that it
            // can still be reported if it is not reached while processing the nested exceptions.
            Exception baseException;

            if (Object.ReferenceEquals(ex, null))
            {
                keepGoing = false;
                msg = "Null exception passed";
                baseException = null;
            }
            else
            {
                keepGoing = true;
                msg = string.Empty;
                baseException = ex.GetBaseException();
                // An exception with no inner exception is its own base; clearing it stops it being
                // appended a second time.
                if (Object.ReferenceEquals(ex, baseException))
                    baseException = null;
            }
            
            // continue processing as long as no termination condition
            // is met. (note that a count is provided to prevent endless loop processing in a
            // worst case scenario...)
            for (int i = 0; i < 5 && keepGoing != false; i++)
            {
                if (Object.ReferenceEquals(ex, null))
                {
                    keepGoing = false;
                }
                else
                {
                    if (i > 0)
                        msg += Environment.NewLine + "Inner exception: ";

                    // get its textual information 
                    msg += GetExceptionText(ex);

                    // the base exception has now been reported
                    if (Object.ReferenceEquals(ex, baseException))
                        baseException = null;

                    // prepare for next iteration
                    ex = ex.InnerException;
                }

            }


            // if the base exception was not reached in the main loop,
            // add it to the log message also.
            if (baseException != null)
                msg += (Environment.NewLine + "...Base exception: " + GetExceptionText(baseException));

            return msg;
        }

        private static string GetExceptionText(Exception ex)
        {
            string msg;
            
            // These types get the full ToString output, including the stack trace; all others get
            // only the type name and message.
            if (ex is NullReferenceException ||
                    ex is IndexOutOfRangeException || ex is ArgumentException)
                msg = ex.ToString();
            else
                msg = ex.GetType().Name + ":" + ex.Message;

            return msg;
        }

        /// <summary>
        /// Returns the current entry assembly version. 
        /// </summary>
        public static string EntryAssemblyVersion()
        {
            string version = "[unknown]";

            try
            {
                //Get the version of the entry assembly.
                System.Version ver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

                //Store the complete version as a string.
                version = string.Format("{0}.{1} ({2})", ver.Major, ver.Minor, ver.Build);
            }
            catch
            {
                // nothing to be done
            }

            return (version);
        }

        /// <summary>
        /// Returns the calling assembly version. 
        /// </summary>
        public static string CallingAssemblyVersion
        {
            get
            {
                string version = "[unknown]";

                try
                {
                    //Get the version of the calling assembly.
                    System.Version ver = System.Reflection.Assembly.GetCallingAssembly().GetName().Version;

                    //Store the complete version as a string.
                    version = string.Format("{0}.{1} ({2})", ver.Major, ver.Minor, ver.Build);
                }
                catch
                {
                    // nothing to be done
                }

                return (version);
            }
        }

    }
}
