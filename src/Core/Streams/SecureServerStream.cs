using System.Net;
using System.Net.Security;
using System.Security.Principal;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// A <see cref="StreamConvertorBase"/> that creates a secure server stream for a stream.
	/// </summary>
	public class SecureServerStream : SecureStream
	{
		/// <summary>
		/// Initialize the server stream with default credentials
		/// </summary>
		public SecureServerStream() : base(SecureProtocol.Negotiate, null)
		{
			// Validates the client with the process's current credentials and requires
			// EncryptAndSign and Identification.
			credentials_ = CredentialCache.DefaultNetworkCredentials;
		}

		/// <summary>
		/// Initialize a server stream
		/// </summary>
		/// <param name="credentials">Credentials to use</param>
		/// <param name="requiredProtectionLevel">The required client protection level</param>
		/// <param name="requiredImpersonationLevel">The required impersonation level</param>
		public SecureServerStream(NetworkCredential credentials, ProtectionLevel requiredProtectionLevel, TokenImpersonationLevel requiredImpersonationLevel) : base(SecureProtocol.Negotiate, null)
		{
			// A client that cannot meet both required levels fails AuthenticateAsServer.
			credentials_ = credentials;
			requiredProtectionLevel_ = requiredProtectionLevel;
			requiredImpersonationLevel_ = requiredImpersonationLevel;
		}

		/// <summary>
		/// Called to activate the authintication context
		/// </summary>
		protected override void OnAuthenticate()
		{
			((NegotiateStream)authStream_).AuthenticateAsServer(credentials_, requiredProtectionLevel_, requiredImpersonationLevel_);
		}
		
		/// <summary>
		/// Credentials to use when validating the client
		/// </summary>
		private NetworkCredential credentials_;

		/// <summary>
		/// The required client protection level
		/// </summary>
		private ProtectionLevel requiredProtectionLevel_ = ProtectionLevel.EncryptAndSign;

		/// <summary>
		/// The required client impersonation level
		/// </summary>
		private TokenImpersonationLevel requiredImpersonationLevel_ = TokenImpersonationLevel.Identification;
	}

}
