using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// An <see cref="ISslServerAuthenticator"/> that validates that the target's common name matches the target host
	/// </summary>
	public class SslServerNameAuthenticator : ISslServerAuthenticator
	{

        /// <summary>
		/// Initialize an instance of SslServerNameAuthenticator
		/// </summary>
		/// <param name="targetHost">The host or null to not check</param>
		public SslServerNameAuthenticator(string targetHost)
		{
			// Only null disables the name check and sends an empty host name. An empty string
			// keeps the check.
			if (targetHost == null)
			{
				validateServerCertificateName_ = false;
				targetHost_ = string.Empty;
			}
			else
				targetHost_ = targetHost;
		}

		/// <summary>
		/// Accessor for the target server host
		/// </summary>
		public string TargetHost
		{
			get {return targetHost_; }
		}


		#region SecureServerClientAuthenticator Members

		/// <summary>
		/// Authenticate that a server is valid
		/// </summary>
		/// <param name="validatingStream">The stream being validated</param>
		/// <param name="peerContext">The sender, certificate, chain and SSL policy errors of the validation callback</param>
		/// <returns>True if there are no SSL policy errors, or if validateServerCertificateName_ is false and the only error is RemoteCertificateNameMismatch.</returns>
		public bool Authenticate(SecureStream validatingStream, object peerContext)
		{
			bool result = false;
			// peerContext must be the object[] built by SecureStream.OnCertificateValidate, or
			// this cast throws.
			SslPolicyErrors errors = (SslPolicyErrors)((object[])peerContext)[(int)SslPeerContext.Errors];

			if (errors == SslPolicyErrors.None)
			{
				result = true;
			}
			else
			{
				// The mask clears only the name-mismatch bit, so a mismatch together with a chain
				// error is still rejected.
				if (!validateServerCertificateName_ && (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None)
				{
					result = true;
				}
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Target host to check
		/// </summary>
		private string targetHost_;
		
		/// <summary>
		/// Validate the server certificate name, e.g. is it for the correct Common Name (default true).
		/// </summary>
		/// <remarks>Default is true. If there are no X509 certificates in the callback then it is not an SSL exchange</remarks>
		private bool validateServerCertificateName_ = true;
	}

}
