/*
 * Start-session request that carries a terminal name, a POS label, a protocol version and optional
 * named session arguments. FromXml reads everything from the first child of the given node. It
 * accepts the version as vtfs-version or, from 2.x messages, as version, and keeps the default 3.1
 * when neither is present. ToXml writes a fixed Standard type, the text fields after NormaliseXML
 * and one session-arg element per key. Any failure while reading or writing surfaces as an
 * InvalidVTSLinkMessageException.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Request that opens a session with the payment application.
	/// </summary>
	public class VTSLinkStartSessionRequest : VTSLinkRequest
	{
		private string terminalName_		= "";
		private string posLabel_			= "";
		private string version_				= "3.1";
		/// <summary>
		/// Starts as an empty collection; the four-argument constructor and the SessionArgs setter
		/// replace it, so it may be null, which ToXml checks for.
		/// </summary>
		private NameValueCollection sessionArg_ = new NameValueCollection();

		public VTSLinkStartSessionRequest()
		{
		}

		public VTSLinkStartSessionRequest( string requestID, string terminalName, string posLabel ) : base()
		{
			RequestID = requestID;
			terminalName_ = terminalName;
			posLabel_ = posLabel;
		}

		public VTSLinkStartSessionRequest( string requestID, string terminalName, string posLabel, NameValueCollection sessionArg ) : base()
		{
			RequestID = requestID;
			terminalName_ = terminalName;
			posLabel_ = posLabel;
			sessionArg_ = sessionArg;
		}

		/// <summary>
		/// The XmlNode indexer returns only the first child with a given name, whereas this method
		/// gathers every direct child named nameToMatch, in document order. Grandchildren are not
		/// searched.
		/// </summary>
		private System.Collections.ArrayList SelectNodes( XmlNode node, string nameToMatch )
		{
			System.Collections.ArrayList searchNodes = new System.Collections.ArrayList();

			// go through all the child nodes 
			foreach( XmlNode n in node.ChildNodes )
			{
				if( n.Name == nameToMatch ) 
				{
					searchNodes.Add( n );
				}
			}

			return searchNodes;
		}

		public override void FromXml(XmlNode node)
		{
			try
			{
				// A missing terminal-name or pos-label gives a null node, so the InnerText read
				// throws and the catch below rejects the message.
				XmlNode terminalNameNode = node.FirstChild[ "terminal-name" ];
				terminalName_ = terminalNameNode.InnerText;

				XmlNode posLabelNode = node.FirstChild[ "pos-label" ];
				posLabel_ = posLabelNode.InnerText;

				XmlNode versionNode = node.FirstChild[ "vtfs-version" ];

				//handle the case where we receive a VTFS 2.x start-session type.
				if (versionNode == null)
				{
					versionNode = node.FirstChild[ "version" ];
					if (versionNode != null)
						version_= versionNode.InnerText;
				}
				else
					version_ = versionNode.InnerText;

				// This check only tests that at least one session-arg exists; SelectNodes then
				// collects all of them.
				if( node.FirstChild[ "session-arg" ] != null )
				{
					System.Collections.ArrayList sessArgs = SelectNodes( node.FirstChild, "session-arg" );

					foreach( XmlNode n in sessArgs )
					{
						// Each session-arg needs a name attribute, otherwise this throws and the
						// message is rejected. NameValueCollection.Add keeps repeated names under
						// one key, so two args named x holding a and b read back as "a,b" and
						// ToXml writes them as one element.
						String name = n.Attributes[ "name" ].Value.ToString();
						String arg = n.InnerText;
						sessionArg_.Add( name, arg );
					}

				}
			}
			catch
			{
				throw new InvalidVTSLinkMessageException( "cannot read xml - format error.");
			}

			// base.FromXml runs only after this class's fields were read without error.
			base.FromXml (node);
		}

		public override string ToXml ()
		{
			string sEncoded;
			try
			{
				string sRequest = "<start-session>";
				sRequest = sRequest + "<type>Standard</type>";
				sRequest = sRequest + "<vtfs-version>" + version_ + "</vtfs-version>";
				sRequest = sRequest + "<terminal-name>" + VTSLinkMessage.NormaliseXML( terminalName_ ) + "</terminal-name>";
				sRequest = sRequest + "<pos-label>" + VTSLinkMessage.NormaliseXML( posLabel_ ) + "</pos-label>";

				if( sessionArg_ != null )
				{
					foreach( string sessArg in sessionArg_.Keys )
					{
						// An empty or whitespace-only key makes ToXml throw. The catch below
						// replaces that exception with the general format-error one, so its
						// "Incorrect session arguments." message does not reach the caller.
						if( sessArg != null && sessArg.Trim() != "" )
						{
							sRequest = sRequest + "<session-arg name='" + VTSLinkMessage.NormaliseXML( sessArg ) + "'>";
							sRequest = sRequest + VTSLinkMessage.NormaliseXML( sessionArg_[ sessArg ] ) + "</session-arg>";
						}
						else
						{
							throw new InvalidVTSLinkMessageException( "Incorrect session arguments." );
						}
					}
				}
				
				sRequest = sRequest + "</start-session>";

				sEncoded = GenerateRequestWrapper( sRequest );
			}
			catch
			{
				throw new InvalidVTSLinkMessageException( "Cannot generate xml - format error.");
			}

			return sEncoded;
		}

		public override VTSLinkResponse CreateResponse ()
		{
			VTSLinkStartSessionResponse response = new VTSLinkStartSessionResponse();
			response.RequestID = this.RequestID;
			return response;
		}

		/// <summary>
		/// The name identifying the terminal
		/// </summary>
		public string TerminalName
		{
			get
			{
				return terminalName_;
			}
			set
			{
				terminalName_ = value;
			}
		}

		/// <summary>
		/// The version of the protocol that the payment application understands
		/// </summary>
		public string Version
		{
			// Version has no setter and changes only through FromXml, so a request built by a
			// constructor always sends 3.1.
			get
			{
				return version_;
			}
		}

		/// <summary>
		/// The POS label, which specifies in broad terms how payment application is configured
		/// </summary>
		public string POSLabel
		{
			get
			{
				return posLabel_;
			}
			set
			{
				posLabel_ = value;
			}
		}

		/// <summary>
		/// Additional pass in arguments, for post POS Link 1.0 protocol additions
		/// </summary>
		public NameValueCollection SessionArgs
		{
			get
			{
				return sessionArg_;
			}
			set
			{
				sessionArg_ = value;
			}
		}
	}
}
