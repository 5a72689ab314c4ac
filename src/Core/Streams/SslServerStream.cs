using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// A <see cref="StreamConvertorBase"/> that creates an SSL server stream for a stream.
	/// </summary>
	public class SslServerStream : SecureStream
	{
		/// <summary>
		/// Initialize a server stream.
		/// </summary>
		/// <param name="serverCertificate">A server certificate</param>
		public SslServerStream(X509Certificate serverCertificate) : 
			this(serverCertificate, false, SslProtocols.Tls12, null)
		{
		}

		/// <summary>
		/// Initialize a server stream.
		/// </summary>
		/// <param name="serverCertificate">A server certificate</param>
		/// <param name="clientCertificateRequired">If a client certificate is required</param>
		/// <param name="supportedProtocols">The security protocols supported</param>
		/// <param name="clientAuthenticator">An authenticator for the client</param>
		public SslServerStream(X509Certificate serverCertificate, bool clientCertificateRequired, SslProtocols supportedProtocols, ISecureProtocolAuthenticator clientAuthenticator) : base(SecureProtocol.SSL, clientAuthenticator)
		{
			// The one-argument form requires no client certificate, allows only TLS 1.2 and has no
			// authenticator, so any policy error on a client certificate fails.
			serverCertificate_ = serverCertificate;
			clientCertificateRequired_ = clientCertificateRequired;
			supportedProtocols_ = supportedProtocols;
		}

		/// <summary>
		/// Called to activate the authintication context
		/// </summary>
		protected override void OnAuthenticate()
		{
			ThrowOnDisposed();

			// The last argument turns off the revocation check on client certificates.
			try
			{
				((SslStream)authStream_).AuthenticateAsServer(serverCertificate_, clientCertificateRequired_, supportedProtocols_, false);
			}
			catch (Exception)
			{
				// A failed handshake disposes this stream, so it cannot be attached again.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// The server certificate to use
		/// </summary>
		private X509Certificate serverCertificate_;
		
		/// <summary>
		/// Request that the client is authenticated
		/// </summary>
		private bool clientCertificateRequired_;

		/// <summary>
		/// The supported security protocols
		/// </summary>
		private SslProtocols supportedProtocols_ = SslProtocols.Tls12;
	}
}
