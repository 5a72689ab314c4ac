using System.Collections.Specialized;
using System.Xml;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Common;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Used to instruct the tPOS to arbitrarily execute a script function.
	/// </summary>
	public class VTSLinkExecuteFunctionRequest : VTSLinkRequest
	{
		#region Members

		/// <summary>
		/// The name-value pair arguments.
		/// </summary>
		private NameValueCollection arguments_ = new NameValueCollection();

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor. Use to instantiate a function execution request. <br/>
		/// No properties are set.
		/// </summary>
		public VTSLinkExecuteFunctionRequest() { }

		/// <summary>
		/// Use to instantiate a function execution request.
		/// </summary>
		/// <param name="requestID"></param>
		/// <param name="arguments">The key value arguments.</param>
		public VTSLinkExecuteFunctionRequest(string requestID, NameValueCollection arguments)
		{
			RequestID = requestID;
			arguments_ = arguments;
		}

		#endregion

		#region overriden methods

		/// <summary>
		/// Constructs an execute function request object from the XML node supplied. This would normally be
		/// a "execute-function" node.
		/// </summary>
		/// <param name="node">XML representation of an execute-function request. This should be the root node.</param>
		public override void FromXml(XmlNode node)
		{
			try
			{
				string k;
				// The first child is the execute-function element; each child is one named
				// argument.
				XmlNode rootNode = node.FirstChild;
				foreach (XmlNode parmNode in rootNode.ChildNodes)
				{
					// An argument without a name attribute throws here and the whole request is
					// rejected.
					k = parmNode.Attributes["name"].Value;
					// Duplicate names are combined by NameValueCollection rather than replacing
					// the earlier value.
					arguments_.Add(k, parmNode.InnerText);
				}
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format exception.");
			}

			base.FromXml(node);
		}

		/// <summary>
		/// Generates a XML string version of this object.
		/// </summary>
		/// <returns></returns>
		public override string ToXml()
		{
			string requestXml = "<execute-function>";
			// A null collection, possible through the constructor or setter, yields an empty
			// execute-function element.
			if (arguments_ != null)
			{
				foreach (string key in arguments_.Keys)
				{
					// The indexer returns all values for a duplicated key joined by commas, so
					// duplicates are sent as one argument.
					requestXml = requestXml + "<argument name='" + NormaliseXML(key) + "'>" + NormaliseXML(arguments_[key]) + "</argument>";
				}
			}

			requestXml += "</execute-function>";
			return GenerateRequestWrapper(requestXml);
		}

		/// <summary>
		/// Create a new instance of a VTSLinkExecuteFunctionResponse object.
		/// </summary>
		/// <returns></returns>
		public override VTSLinkResponse CreateResponse()
		{
			VTSLinkExecuteFunctionResponse response = new VTSLinkExecuteFunctionResponse();
			response.RequestID = this.RequestID;
			return response;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the name value collection of arguments.
		/// </summary>
		public NameValueCollection Arguments
		{
			get
			{
				return arguments_;
			}
			set
			{
				arguments_ = value;
			}
		}
		#endregion
	}
}
