/*
 * Carries the named results of an executed function as a response. FromXml adds the name attribute
 * and text of each element under the node's first child to a name-value collection, then lets the
 * base class parse the rest; ToXml writes each pair back as an escaped result element inside the
 * response wrapper.
 */
using System.Collections.Specialized;
using System.Xml;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	public class VTSLinkExecuteFunctionResponse : VTSLinkResponse 
	{
		private NameValueCollection results_ = new NameValueCollection();

		public VTSLinkExecuteFunctionResponse() {}

		public VTSLinkExecuteFunctionResponse(string requestID, NameValueCollection results) 
		{
			RequestID = requestID;
			results_ = results;
		}

		public override void FromXml( XmlNode node ) 
		{
			// A missing first child or name attribute throws inside the loop and is reported as a
			// message format error.
			try 
			{
				string name;
				foreach(XmlNode n in node.FirstChild.ChildNodes)
				{
					name = n.Attributes["name"].Value;
					results_.Add(name, n.InnerText);
				}
			}
			catch 
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format exception.");
			}

			base.FromXml(node);
		}

		public override string ToXml() 
		{
			string s = "<execute-function>";

			if (results_ != null)
			{	
				foreach(string name in results_.Keys)
				{
					s += "<result name='" + VTSLinkMessage.NormaliseXML(name) + "'>" + VTSLinkMessage.NormaliseXML(results_[name]) + "</result>";
				}
			}
			s += "</execute-function>";
			return GenerateResponseWrapper(s);
		}

		public NameValueCollection Results
		{
			get {return results_;}
			set {results_ = value;}
		}

	}
}
