/*
 * Reads and writes the reply to an end-session request, whose body is an empty end-session element
 * inside the shared response wrapper.
 */
using System.Xml;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	public class VTSLinkEndSessionResponse : VTSLinkResponse 
	{
		public VTSLinkEndSessionResponse() {}

		public VTSLinkEndSessionResponse(string requestID) 
		{
			RequestID = requestID;
		}

		public override void FromXml( XmlNode node ) 
		{
			// Only the element's presence is checked before the base class parses the rest.
			if (node["end-session"] != null)
			{
				base.FromXml(node);
			}
			else
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format error.");
			}
		}

		public override string ToXml() 
		{
			return GenerateResponseWrapper("<end-session/>");
		}

	}
}
