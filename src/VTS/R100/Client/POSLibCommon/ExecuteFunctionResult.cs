using System.Collections.Specialized;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
    /// <summary>Class holding result of an ExecuteFunction() message exchange with VTS</summary>
    public class ExecuteFunctionResult
    {
        /// <summary>Result of the message exchange</summary>
        public RequestResult		RequestResult = RequestResult.GeneralFailure;
        /// <summary>return values of the function is any</summary>
        public NameValueCollection	ReturnValues;

        /// <summary>Message handle of a failed outbound message is any</summary>
        public int					MessageHandle = -1;
    }
}
