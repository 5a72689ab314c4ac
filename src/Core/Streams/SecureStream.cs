using System;
using System.Security.Principal;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// An <see cref="IStreamModifier"/> implementation that provides Secure Data Transfer for other network streams.
    /// Based on <see cref="AuthenticatedStream"/>
	/// </summary>
	public abstract class SecureStream : StreamConvertorBase, IStreamModifier
	{
		/// <summary>
		/// Base constructor for a SecureStream
		/// </summary>
		/// <param name="protocol">The secure protocol to use</param>
		/// <param name="authenticator">An authenticator for this secure stream</param>
		protected SecureStream(SecureProtocol protocol, ISecureProtocolAuthenticator authenticator)
		{
			// protocol_ picks NegotiateStream or SslStream at attach time. The authenticator is
			// used only by the SSL certificate callback.
			protocol_ = protocol;
			authenticator_ = authenticator;
		}

		/// <summary>
		/// Attach a runtime stream to this secure protocol and activate the security context.
		/// </summary>
		/// <param name="stream">The stream to attach.</param>
		public void AttachModifiedStream(IStream stream)
		{
			ThrowOnDisposed();

			if (protocol_ == SecureProtocol.Negotiate)
			{
				// true keeps the inner stream open when authStream_ is disposed, so its owner must
				// close it.
				authStream_ = new NegotiateStream(stream.GetFrameworkStream(), true);
			}
			else if (protocol_ == SecureProtocol.SSL)
			{
				authStream_ = new SslStream(stream.GetFrameworkStream(), true, new RemoteCertificateValidationCallback(OnCertificateValidate), null);
			}
			else
			{
				throw new ApplicationException(string.Format("Unsupported secure protocol - {0}", protocol_));
			}

			// stream_ switches only after OnAuthenticate returns, so data never passes through it
			// unauthenticated.
			OnAuthenticate();
			stream_ = authStream_;
		}

		/// <summary>
		/// Request if the stream is encrypted (protected) for confidentiality. 
		/// </summary>
		/// <remarks>
		/// Impersonation level warnings apply to this property
		/// </remarks>
		public bool IsEncrypted
		{
			get
			{
				// These properties throw before AttachModifiedStream and after dispose, since
				// OnDispose sets authStream_ to null.
				ThrowIfNotAttached();
				return authStream_.IsEncrypted;
			}
		}

		/// <summary>
		/// Request if the stream is signed (verfied) for data integrity
		/// </summary>
		/// <remarks>
		/// Impersonation level warnings apply to this property
		/// </remarks>
		public bool IsSigned
		{
			get
			{
				ThrowIfNotAttached();
				return authStream_.IsSigned;
			}
		}

		/// <summary>
		/// Request if the stream is authenticated (Shared authentication key between server and client)
		/// </summary>
		public bool IsAuthenticated
		{
			get
			{
				ThrowIfNotAttached();
				return authStream_.IsAuthenticated;
			}
		}

		/// <summary>
		/// Request if both sides are authenticated
		/// </summary>
		public bool IsMutuallyAuthenticated
		{
			get
			{
				ThrowIfNotAttached();
				return authStream_.IsMutuallyAuthenticated;
			}
		}

        /// <summary>
        /// Represents the identity being verified by the client
        /// </summary>
        public IIdentity RemoteIdentity
        {
            get
            {
                ThrowIfNotAttached();

                IIdentity identity = null;
                // Always null for SSL streams, and ImpersonationLevel below is always None for
                // them.
                if (authStream_ is NegotiateStream)
                    identity = ((NegotiateStream)authStream_).RemoteIdentity;
 
                return identity;
            }
        }

        /// <summary>
        /// The impersonation level that was granted to the server.
        /// </summary>
        public TokenImpersonationLevel ImpersonationLevel
        {
            get
            {
                ThrowIfNotAttached();

                TokenImpersonationLevel level = TokenImpersonationLevel.None;
                if (authStream_ is NegotiateStream)
                    level = ((NegotiateStream)authStream_).ImpersonationLevel;
                return level;
            }
        }        

		/// <summary>
		/// Called to cleanup resources when the object is being disposed.
		/// </summary>
		protected override void OnDispose()
		{
			// This also covers a stream that was never attached, where authStream_ is null and the
			// call throws.
			try
			{
				// protect from double dispose
				authStream_.Dispose();
			}
			catch 
			{
			}
			authStream_ = null;
		
			base.OnDispose ();
		}

		/// <summary>
		/// Called when to validate a certificate. If <seealso cref="authenticator_"/> is null then the platform's policy result is used.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="cert">the certificate</param>
		/// <param name="chain">other certificates in the chain</param>
		/// <param name="errors">policy violations</param>
		/// <returns>true if authenticator is null and there are no policy errors, otherwise returns the value of <see cref="ISecureProtocolAuthenticator.Authenticate"/>.</returns>
		protected bool OnCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
		{
            bool result;

            // Without an authenticator, any policy error rejects the certificate. With one, its
            // answer alone decides, even when errors is not None.
            if (authenticator_ == null)
                result = errors == SslPolicyErrors.None;
            else
            {
                // The order must match SslPeerContext, which authenticators use as indexes into
                // this array.
                object[] peerContext = new object[] { sender, cert, chain, errors };
                result = authenticator_.Authenticate(this, peerContext);
            }
			return result;
		}

		/// <summary>
		/// Thrown when the stream is being accessed without having been attached
		/// </summary>
		private void ThrowIfNotAttached()
		{
			if (authStream_ == null)
			{
				throw new InvalidOperationException("SecureStream has not been attached.");
			}
		}

		/// <summary>
		/// Called to activate the authintication context
		/// </summary>
		protected abstract void OnAuthenticate();

		/// <summary>
		/// The underlying authentication stream
		/// </summary>
		protected AuthenticatedStream authStream_;

		/// <summary>
		/// The authenticator for this stream
		/// </summary>
		protected ISecureProtocolAuthenticator authenticator_;

		/// <summary>
		/// The security protocol to use on this stream 
		/// </summary>
		private SecureProtocol protocol_ = SecureProtocol.Negotiate;
	}

}
