namespace Galsabex.Payments.Core.Messaging
{
	/// <summary>
	/// Represents a result from a receive operation on a client socket stream.
	/// </summary>
	public class ClientResult
	{
		/// <summary>
		/// Returned response from the server.
		/// </summary>
		private ByteArray response_;
		
		/// <summary>
		/// Outcome of the client operation.
		/// </summary>
		private ClientResultType result_ = ClientResultType.NoConnection;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClientResult(ClientResultType result, ByteArray response)
		{
			result_ = result;
			response_ = response;
		}

		/// <summary>
		/// Outcome of the transmission.
		/// </summary>
		public ClientResultType Result
		{
			get{return result_;}
		}

		/// <summary>
		/// The received message (null if result != success).
		/// </summary>
		public ByteArray Response
		{
			get{return response_;}
		}
		
		public override string ToString()
		{
			// This shows the response length in bytes, or "--" when there is no response, e.g.
			// "ClientResult<NoConnection, -->".
			return string.Format("ClientResult<{0}, {1}b>", result_, response_ == null ? "--" : response_.Count.ToString());
		}
	}
}
