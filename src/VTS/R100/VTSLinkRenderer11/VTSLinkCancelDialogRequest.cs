/*
 * Request with no fields beyond the base request. It serialises as an empty cancel-dialog element
 * inside the request wrapper, and its response is a cancel-dialog response that carries the same
 * request ID.
 */
using System.Xml;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Request that cancels the dialog currently shown.
	/// </summary>
	public class VTSLinkCancelDialogRequest : VTSLinkRequest
	{
		public VTSLinkCancelDialogRequest() : base()
		{
		}

		public VTSLinkCancelDialogRequest( string requestID ) : base()
		{
			RequestID = requestID;
		}

		public override void FromXml(XmlNode node)
		{
			base.FromXml (node);
		}

		public override string ToXml ()
		{
			return GenerateRequestWrapper( "<cancel-dialog/>" );
		}

		public override VTSLinkResponse CreateResponse ()
		{
			VTSLinkCancelDialogResponse response = new VTSLinkCancelDialogResponse();
			response.RequestID = this.RequestID;
			return response;
		}
	}
}
