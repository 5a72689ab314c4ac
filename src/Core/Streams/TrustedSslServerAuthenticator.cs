using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Sockets;

namespace Galsabex.Payments.Core.Streams
{
    /// <summary>
    /// An <see cref="ISslServerAuthenticator"/> that validates a server's X509 certificate
    /// </summary>
    public class TrustedSslServerAuthenticator : ISslServerAuthenticator
    {
        /// <summary>
        /// Initialize an instance of TrustedSslServerAuthenticator
        /// </summary>
        /// <param name="targetHost">The server host to expect and verify</param>
        public TrustedSslServerAuthenticator(string targetHost)
        {
            // Only handed to SslStream as the expected server name through TargetHost.
            // Authenticate never reads it.
            targetHost_ = targetHost;
        }

        #region ISslServerAuthenticator Members

        /// <summary>
        /// Accessor for the target server host
        /// </summary>
        public string TargetHost
        {
            get { return targetHost_; }
        }

        /// <summary>
        /// Authenticate that a server is valid
        /// </summary>
        /// <param name="validatingStream">The stream being validated</param>
        /// <param name="peerContext">The sender, certificate, chain and SSL policy errors of the validation callback</param>
        /// <returns>True if there are no SSL policy errors and the certificate is within its validity period.</returns>
        public bool Authenticate(SecureStream validatingStream, object peerContext)
        {
            object[] context = (object[])peerContext;
            // A missing certificate makes this constructor throw, which aborts the handshake.
            using (X509Certificate2 cert2 = new X509Certificate2((X509Certificate)context[(int)SslPeerContext.Certificate]))
            {
                SslPolicyErrors errors = (SslPolicyErrors)context[(int)SslPeerContext.Errors];

                // Both bounds are inclusive and compared in local time.
                return errors == SslPolicyErrors.None &&
                    DateTime.Now >= cert2.NotBefore &&
                    DateTime.Now <= cert2.NotAfter;
            }
        }

        #endregion
    
        /// <summary>
		/// Target host used as common name to check
		/// </summary>
		private readonly string targetHost_;
    }

}
