/*
 * Ping request with an optional lifetime given in seconds. TimeSpan.MaxValue stands for no
 * lifetime, both as the default and when the lifetime element is absent on read. HasLifetime
 * decides whether ToXml writes the lifetime element.
 */
using System;
using System.Globalization;
using System.Xml;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Request that checks the payment application is alive.
	/// </summary>
	public class VTSLinkPingRequest : VTSLinkRequest
	{
		private TimeSpan lifetime_ = TimeSpan.MaxValue;

		public VTSLinkPingRequest() : base()
		{
		}

		public VTSLinkPingRequest( TimeSpan lifetime ) : base()
		{
			lifetime_ = lifetime;
		}

		public VTSLinkPingRequest( string requestID ) : base()
		{
			RequestID = requestID;
		}

		public override void FromXml(XmlNode node)
		{
			// A message without a ping element is rejected before any field changes.
			if( node[ "ping" ] == null )
			{
				throw new InvalidVTSLinkMessageException( "cannot read xml - format error.");
			}

			XmlNode pingNode = node[ "ping" ];

			XmlNode lifetimeNode = pingNode[ "lifetime" ];
			if( lifetimeNode != null )
			{
				// The lifetime is in seconds and may have a fraction, written with a point in any
				// culture.
				lifetime_ = TimeSpan.FromSeconds( Double.Parse( lifetimeNode.InnerText, CultureInfo.InvariantCulture ) );
			}
			else
			{
				// Resetting here means a reused instance does not keep a lifetime from an earlier
				// message.
				lifetime_ = TimeSpan.MaxValue;
			}

			// base.FromXml runs only after the ping fields have been read.
			base.FromXml (node);
		}

		public override string ToXml ()
		{
			string sRequest = "<ping>";
			if( HasLifetime )
			{
				string lifetime = VTSLinkDialogRequest.TimeSpanToSeconds( lifetime_ );
				sRequest += String.Format(  "<lifetime>{0}</lifetime>", lifetime );
			}
			sRequest += "</ping>";

			return GenerateRequestWrapper( sRequest );
		}

		public override VTSLinkResponse CreateResponse ()
		{
			VTSLinkPingResponse response = new VTSLinkPingResponse();
			response.RequestID = this.RequestID;
			return response;
		}

		public bool HasLifetime
		{
			get
			{
				return VTSLinkDialogRequest.HasNormalValue( lifetime_ );
			}
		}

		public TimeSpan Lifetime
		{
			get
			{
				return lifetime_;
			}
			set
			{
				lifetime_ = value;
			}
		}
	}
}
