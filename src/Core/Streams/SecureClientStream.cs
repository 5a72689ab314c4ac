using System.Net;
using System.Net.Security;
using System.Security.Principal;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// A <see cref="StreamConvertorBase"/> that creates a secure client stream for a stream.
	/// </summary>
	public class SecureClientStream : SecureStream
	{
		/// <summary>
		/// Initialize a client stream with default credentials 
		/// </summary>
		public SecureClientStream() : base(SecureProtocol.Negotiate, null)
		{
			// Uses the process's current credentials with EncryptAndSign and Identification. The
			// authenticator is null because Negotiate streams never call the certificate callback.
			credentials_ = CredentialCache.DefaultNetworkCredentials;
		}

		/// <summary>
		/// Initialize a client stream
		/// </summary>
		/// <param name="credentials">Credentials to use</param>
		/// <param name="protectionLevel">The level of protection for client authentication</param>
		/// <param name="allowedImpersonationLevel">The allowed impersonation level</param>
		public SecureClientStream(NetworkCredential credentials, ProtectionLevel protectionLevel, TokenImpersonationLevel allowedImpersonationLevel) : base(SecureProtocol.Negotiate, null)
		{
			// AuthenticateAsClient always gets an empty target name, so these three values are the
			// only client settings.
			credentials_ = credentials;
			protectionLevel_ = protectionLevel;
			allowedImpersonationLevel_ = allowedImpersonationLevel;
		}

		/// <summary>
		/// Called to activate the authintication context
		/// </summary>
		protected override void OnAuthenticate()
		{
			((NegotiateStream)authStream_).AuthenticateAsClient(credentials_, string.Empty, protectionLevel_, allowedImpersonationLevel_);
		}
		
		/// <summary>
		/// Credentials that will be presented to the server.
		/// </summary>
		private NetworkCredential credentials_;

		/// <summary>
		/// The level of security that will be provided to this stream
		/// </summary>
		private ProtectionLevel protectionLevel_ = ProtectionLevel.EncryptAndSign;

		/// <summary>
		/// The allowed impersonation level
		/// </summary>
		private TokenImpersonationLevel allowedImpersonationLevel_ = TokenImpersonationLevel.Identification;
	}

}
