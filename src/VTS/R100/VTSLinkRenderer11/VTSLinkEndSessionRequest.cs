using System.Xml;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Common;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Request to end the tPOS connection and release any hardware resources.
	/// Ie: Smart card readers. This request will be ignored if any other request to VTSLink is
	/// a request for input from a device. Once any device tells VTSLink that it must respond with some input no 
	/// other task or request will be serviced until the user responds on that device.
	/// </summary>
	public class VTSLinkEndSessionRequest : VTSLinkRequest
	{
		#region Constructors

		public VTSLinkEndSessionRequest()
		{
		}

		/// <summary>
		/// Use to instantiate an end session request.
		/// </summary>
		/// <param name="requestID"></param>
		public VTSLinkEndSessionRequest(string requestID)
		{
			RequestID = requestID;
		}
		#endregion

		#region Overriden Methods

		/// <summary>
		/// Constructs an end session request object from the XML node supplied.
		/// </summary>
		/// <param name="node">XML representation of an end session request.</param>
		public override void FromXml(XmlNode node)
		{
			// Only the presence of the end-session child is checked; it carries no content.
			if (node["end-session"] == null)
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format error.");
			}

			base.FromXml(node);
		}

		/// <summary>
		/// Generates a XML string version of this end session request.
		/// </summary>
		/// <returns></returns>
		public override string ToXml()
		{
			// Self-closing element because the request has no fields beyond the wrapper.
			return GenerateRequestWrapper("<end-session/>");
		}

		/// <summary>
		/// Create a new instance of a VTSLinkEndSessionResponse object.
		/// </summary>
		/// <returns></returns>
		public override VTSLinkResponse CreateResponse()
		{
			VTSLinkEndSessionResponse response = new VTSLinkEndSessionResponse();
			response.RequestID = this.RequestID;
			return response;
		}
		#endregion
	}
}
