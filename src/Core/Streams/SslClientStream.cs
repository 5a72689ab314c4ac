using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// A <see cref="StreamConvertorBase"/> that creates a SSL client stream for a stream
	/// </summary>
	public class SslClientStream : SecureStream
	{
		/// <summary>
		/// Initialize a new instance of SslClientStream.
		/// </summary>
		/// <param name="targetHost">The fully qualified host name that the server must use</param>
		public SslClientStream(string targetHost) : 
			this(new X509CertificateCollection(), SslProtocols.Tls12, new SslServerNameAuthenticator(targetHost), false)
		{
		}

		/// <summary>
		/// Initialize a new instance of SslClientStream.
		/// </summary>
		/// <param name="clientCertificates">The certificates to use when authenticating the client to the server</param>
		/// <param name="protocols">The security protocols to support</param>
		///  <param name="serverAuthenticator">An authenticator for the server</param>
		public SslClientStream(X509CertificateCollection clientCertificates, SslProtocols protocols, ISslServerAuthenticator serverAuthenticator) :
			this(clientCertificates, protocols, serverAuthenticator, false)
		{
		}

        /// <summary>
        /// Initialize a new instance of SslClientStream.
        /// </summary>
        /// <param name="clientCertificates">The certificates to use when authenticating the client to the server</param>
        /// <param name="protocols">The security protocols to support</param>
        ///  <param name="serverAuthenticator">An authenticator for the server</param>
        /// <param name="checkCertificateRevocationList">If the server certificate revocation should be check.</param>
		public SslClientStream(X509CertificateCollection clientCertificates, SslProtocols protocols, ISslServerAuthenticator serverAuthenticator, bool checkCertificateRevocationList) :
            base(SecureProtocol.SSL, serverAuthenticator)
        {
			// The targetHost constructor gives no client certificates, TLS 1.2 only, no revocation
			// check and name checking through SslServerNameAuthenticator.
			clientCertificates_ = clientCertificates;
			protocols_ = protocols;
			checkCertificateRevocationList_ = checkCertificateRevocationList;
        }

		/// <summary>
		/// Called to activate the authintication context
		/// </summary>
		protected override void OnAuthenticate()
		{
			ThrowOnDisposed();

            // The cast holds because constructors accept only ISslServerAuthenticator. With no
            // authenticator, an empty host name is sent.
            string targetHost = string.Empty;
            if (authenticator_ != null)
                targetHost = ((ISslServerAuthenticator)authenticator_).TargetHost;

            try
			{
				((SslStream)authStream_).AuthenticateAsClient(targetHost, clientCertificates_, protocols_, checkCertificateRevocationList_);
			}
			catch (Exception)
			{
				// A failed handshake disposes this stream, so it cannot be attached again. The
				// original exception is rethrown.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// If the server certificate revocation list should be checked.
		/// </summary>
		private bool checkCertificateRevocationList_;

		/// <summary>
		/// Certificates to use when authenticating the client or an empty collection.
		/// </summary>
		private X509CertificateCollection clientCertificates_ = new X509CertificateCollection();

		/// <summary>
		/// The allowed protocols
		/// </summary>
		private SslProtocols protocols_ = SslProtocols.Tls12;
    }

}
