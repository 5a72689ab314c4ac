using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Galsabex.Payments.Core;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	#region Public Message Classes
	// Initial versions of classes use static fields and methods to plug the messages with their responses
	/// <summary>
	/// Message class used as a base for all messages between client and server
	/// </summary>
	/// <remarks>
	/// At an intermediate level, the messages can either be reqests or responses.  Requests are created from
	/// classes that derive from VTSLinkRequest.  This intermediate class provides functionality for converting
	/// requests to and from XML.  Each request type has its own class that derives from VTSLinkRequest.  Requests
	/// need to have a dynamically assigned request ID (simple ordered integers), that can later be used to identify the
	/// response to the request.
	/// </remarks>
	public abstract class VTSLinkMessage
	{
		#region Member Variables
		private string requestID_ = null;
		/// <summary>
		/// A single counter shared by every message type for the life of the process, starting at
		/// 1.
		/// </summary>
		private static long nextID_ = 1;
		private static Hashtable requestTypes_;
		private static Hashtable responseTypes_;
		#endregion

		#region Abstract Methods
		public abstract string ToXml();
		#endregion
		/// <summary>
		/// Encoding.ASCII sends any character above 127 as '?', so the XML must stay within ASCII
		/// to arrive intact.
		/// </summary>
		public ByteArray ToBytes()
		{
			// Use ASCII for backwards compatbility (with the .NET 2 protocol, writing the ASCII 
			// actually changes to the Default encoding page.  Since this Default encoding is 
			// exactly consistant with .NET 1 (perhaps not .NET 1.1), this is consistent.
			return new ByteArray(Encoding.ASCII.GetBytes(VTSLinkHeader.AttachHeader(ToXml())));
		}

		/// <summary>
		/// Escapes the five XML special characters; null returns null. '&amp;' goes first,
		/// otherwise the entities added by later replacements would be escaped again. Example:
		/// "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c".
		/// </summary>
		public static string NormaliseXML(string plainText)
		{
			// Convert characters based on http://www.w3schools.com/tags/ref_entities.asp
			string retValue = plainText;
			if (retValue != null)
			{
				retValue = retValue.Replace("&", "&amp;");
				retValue = retValue.Replace("<", "&lt;");
				retValue = retValue.Replace(">", "&gt;");
				retValue = retValue.Replace("'", "&apos;");
				retValue = retValue.Replace("\"", "&quot;");
			}
			return retValue;
		}

		/// <summary>
		/// Only the first Count bytes of the buffer are decoded.
		/// </summary>
		public static VTSLinkMessage FromBytes(ByteArray byteMessage)
		{
			// Use ASCII for backwards compatbility (with the .NET 2 protocol, writing the ASCII 
			// actually changes to the Default encoding page.  Since this Default encoding is 
			// exactly consistant with .NET 1 (perhaps not .NET 1.1), this is consistent.
			return CreateMessage(Encoding.ASCII.GetString(byteMessage.Bytes, 0, byteMessage.Count));
		}

		/// <summary>
		/// Reads requestID from the root element. Any failure, including a missing attribute, is
		/// reported as InvalidVTSLinkMessageException.
		/// </summary>
		public virtual void FromXml(XmlNode node)
		{
			try
			{
				requestID_ = node.Attributes["requestID"].Value;
			}
			catch(Exception e)
			{
				throw new InvalidVTSLinkMessageException("Invalid Xml.");
			}
		}

		#region System.Object
		/// <summary>
		/// Two messages are equal when their serialized XML is identical, whatever their types.
		/// </summary>
		public override bool Equals(object obj)
		{
			VTSLinkMessage msg = obj as VTSLinkMessage;
			return ((msg != null) && (this.ToXml() == msg.ToXml()));
		}

		public override int GetHashCode()
		{
			return requestID_.GetHashCode();
		}
		#endregion

		#region Properties
		public string RequestID { get{return requestID_;} set{requestID_ = value;} }
		/// <summary>
		/// True only for types deriving from VTSLinkRequest.
		/// </summary>
		public bool IsRequest { get { return this.GetType().IsSubclassOf(typeof(VTSLinkRequest)); } }
		#endregion

		#region Class Methods
		/// <summary>
		/// The root must be pipa-request or pipa-response, and its first child's name picks the
		/// concrete type. An unknown root or child name leaves the type null. Every error surfaces
		/// as InvalidVTSLinkMessageException.
		/// </summary>
		public static VTSLinkMessage CreateMessage(string xml)
		{
			Type t = null;
			try
			{
				TextReader tr = new StringReader(xml);
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, loading never fetches external resources such as a referenced
				// DTD.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(tr);
				XmlNode node = xmlDoc.DocumentElement;
				if(node.Name == "pipa-request")
				{
					// One name can map to two types: "ping" gives VTSLinkPingRequest here and
					// VTSLinkPingResponse under pipa-response.
					t = (Type)requestTypes_[node.FirstChild.Name];
				}
				else if(node.Name == "pipa-response")
				{
					t = (Type)responseTypes_[node.FirstChild.Name];
				}
				// The root node is passed, not its child, so FromXml finds requestID on the root.
				return CreateDynamicMessage(t, node);
			}
			catch(Exception ex)
			{
				throw new InvalidVTSLinkMessageException("Invalid Xml");
			}
		}
		#endregion

		#region Implementation... Internal
		/// <summary>
		/// Every mapped type needs a public parameterless constructor, because GetConstructor with
		/// an empty type array finds only public ones.
		/// </summary>
		private static VTSLinkMessage CreateDynamicMessage(Type messageType, XmlNode node)
		{
			Type[] types = new Type[0];
			ConstructorInfo constructor = messageType.GetConstructor(types);
			VTSLinkMessage msg = constructor.Invoke(null) as VTSLinkMessage;
			msg.FromXml(node);
			return msg;
		}
		#endregion


		#region Next Request ID Code

		/// <summary>
		/// Each read consumes an ID ("ReqID1", "ReqID2", ...), so reading it only to inspect it
		/// still advances the counter.
		/// </summary>
		public static string NextRequestID
		{
			get { return "ReqID" + nextID_++; }
		}
		#endregion

		#region Type Maps
		/// <summary>
		/// These keys are the wire element names. A message type missing from the map is rejected
		/// by CreateMessage. All dialog requests share the single "dialog-result" response.
		/// </summary>
		static VTSLinkMessage()
		{
			requestTypes_ = new Hashtable();
			responseTypes_ = new Hashtable();
			// Request types and responses for version 1.0
			requestTypes_.Add("start-session", typeof(VTSLinkStartSessionRequest));
			requestTypes_.Add("print-receipt", typeof(VTSLinkPrintReceiptRequest));
			requestTypes_.Add("ping", typeof(VTSLinkPingRequest));
			requestTypes_.Add("cancel-dialog", typeof(VTSLinkCancelDialogRequest));
			requestTypes_.Add("show-message-dialog", typeof(VTSLinkShowMessageDialogRequest));
			requestTypes_.Add("card-swipe-dialog", typeof(VTSLinkCardSwipeDialogRequest));
			requestTypes_.Add("input-dialog", typeof(VTSLinkInputDialogRequest));
			requestTypes_.Add("list-dialog", typeof(VTSLinkListDialogRequest));
			requestTypes_.Add("table-dialog", typeof(VTSLinkTableDialogRequest));
			requestTypes_.Add("end-session", typeof(VTSLinkEndSessionRequest));
			requestTypes_.Add("execute-function", typeof(VTSLinkExecuteFunctionRequest)); // version 1.1

			// Response Types for version 1.0
			responseTypes_.Add("start-session", typeof(VTSLinkStartSessionResponse));
			responseTypes_.Add("print-receipt", typeof(VTSLinkPrintReceiptResponse));
			responseTypes_.Add("ping", typeof(VTSLinkPingResponse));
			responseTypes_.Add("cancel-dialog", typeof(VTSLinkCancelDialogResponse));
			responseTypes_.Add("dialog-result", typeof(VTSLinkDialogResponse));
			responseTypes_.Add("end-session", typeof(VTSLinkEndSessionResponse));
			responseTypes_.Add("execute-function", typeof(VTSLinkExecuteFunctionResponse)); // version 1.1
		}
		#endregion

	}

	/// <summary>
	/// Message class for holding the requests.
	/// </summary>
	/// <remarks>
	/// Seure Server will create and send messages of this type to the client.  The client will listen for messages of this
	/// type and respond to them.  Each message class also contains functionality to create its own dynamic response message.
	/// The communication implementation is designed to support multiple message types within one message.  Different message
	/// classes can all be derived from this base class, and each type can have their own Response message.  We can even support
	/// multiple requests within one message.  Multiple responses within one message will not be supported.  For now, if the
	/// incoming message has multiple request subnodes, the server will only serve up the response for the first request (may not
	/// always be the first one listed in the XML.
	/// </remarks>
	public abstract class VTSLinkRequest : VTSLinkMessage
	{
		#region Abstract Methods
		public abstract VTSLinkResponse CreateResponse();
		#endregion

		#region Methods
		public string GenerateRequestWrapper(string innerText)
		{
			// The request ID is placed between single quotes without escaping, so it must contain
			// no quote or ampersand; generated IDs like "ReqID7" meet this.
			string outerXml = "<pipa-request requestID='" + RequestID + "'>";
			outerXml += innerText;
			outerXml += "</pipa-request>";
			return outerXml;
		}
		#endregion
	}

	/// <summary>
	/// Base class for messages that encapsulate dialogs from the server
	/// </summary>
	/// <remarks>
	/// Dialog requests are messages sent from the server to the client that are supposed to result in some form of UI display
	/// and response to the client.  Attributes include a Timeout, which is the amount of time the user has to respond to the dialog.
	/// </remarks>
	public abstract class VTSLinkDialogRequest : VTSLinkRequest
	{
		#region Class Methods

		/// <summary>
		/// Keys are POSDialog.DialogType values; CreateRequest needs an entry for every dialog type
		/// it is given.
		/// </summary>
		static VTSLinkDialogRequest()
		{
			dialogTypes_ = new Hashtable();
			dialogTypes_.Add("POSCardSwipeDialog", typeof(VTSLinkCardSwipeDialogRequest));
			dialogTypes_.Add("POSMessageDialog", typeof(VTSLinkShowMessageDialogRequest));
			dialogTypes_.Add("POSListDialog", typeof(VTSLinkListDialogRequest));
			dialogTypes_.Add("POSTableDialog", typeof(VTSLinkTableDialogRequest));
			dialogTypes_.Add("POSInputDialog", typeof(VTSLinkInputDialogRequest));
		}

		#endregion

		#region Member Variables
		static Hashtable dialogTypes_;
		#endregion

		#region Abstract Methods
		public abstract Galsabex.Payments.VTS.R100.POSTypes.POSDialog CreateDialog();
		public abstract void FromDialog(Galsabex.Payments.VTS.R100.POSTypes.POSDialog dialog);
		#endregion

		#region Static Methods
		public static VTSLinkDialogRequest CreateRequest(Galsabex.Payments.VTS.R100.POSTypes.POSDialog dialog)
		{
			Type t = (Type)dialogTypes_[dialog.DialogType];
			Type[] types = new Type[0];
			ConstructorInfo constructor = t.GetConstructor(types);
			VTSLinkDialogRequest msg = constructor.Invoke(null) as VTSLinkDialogRequest;
			// A fresh ID is assigned before FromDialog copies the dialog's contents.
			msg.RequestID = NextRequestID;
			msg.FromDialog(dialog);
			return msg;
		}

		public static bool HasNormalValue(TimeSpan span)
		{
			// "Normal" means positive and at least one second (10,000,000 ticks) below
			// TimeSpan.MaxValue.
			return ((span.Ticks > 0) && (span.Ticks <= TimeSpan.MaxValue.Ticks - 10000000));
		}

		/// <summary>
		/// Returns the seconds as text, or null for zero or negative spans so the caller omits the
		/// element. Spans within one second of MaxValue are clamped to MaxValue minus one second.
		/// Example: 90 s gives "90".
		/// </summary>
		public static string TimeSpanToSeconds(TimeSpan span)
		{
			if (span.Ticks <= 0)
			{
				return null;
			}
			else if (span.Ticks > TimeSpan.MaxValue.Ticks - 10000000)
			{	// Some APSs set the Value to TiimeSpan.MaxValues; Must adjust down so .NET 2.0 compact framework can JUST handle it
				return TimeSpan.FromTicks(TimeSpan.MaxValue.Ticks - 10000000).TotalSeconds.ToString(CultureInfo.InvariantCulture);		// This should leave 5e32 seconds!
			}
			else
			{
				return span.TotalSeconds.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A &lt;beep&gt; element is appended only when beepInfo is non-null and NumBeeps is above
		/// 0; a null xmlString throws only in that case. &lt;count&gt; is always written, while
		/// initial-wait and interval appear only when positive.
		/// </summary>
		public static void AddBeepInfoToXml(ref string xmlString, Galsabex.Payments.VTS.R100.POSTypes.BeepInfo beepInfo)
		{
			if (beepInfo != null)
			{
				if (xmlString == null)
				{
					throw new ArgumentNullException("xmlString");
				}
				if (beepInfo.NumBeeps > 0)
				{
					StringBuilder beepTextBuilder = new StringBuilder("<beep>");
					string timeValue = TimeSpanToSeconds(beepInfo.InitialWait);
					if (timeValue != null)
					{
						beepTextBuilder.Append("<initial-wait>");
						beepTextBuilder.Append(timeValue);
						beepTextBuilder.Append("</initial-wait>");						
					}
					beepTextBuilder.Append("<count>");
					beepTextBuilder.Append(beepInfo.NumBeeps);
					beepTextBuilder.Append("</count>");
					timeValue = TimeSpanToSeconds(beepInfo.BeepInterval);
					if (timeValue != null)
					{
						beepTextBuilder.Append("<interval>");
						beepTextBuilder.Append(timeValue);
						beepTextBuilder.Append("</interval>");						
					}
					beepTextBuilder.Append("</beep>");
					xmlString = xmlString + beepTextBuilder.ToString();
				}
			}
		}

		/// <summary>
		/// Returns null for a null node. Missing initial-wait or interval leave BeepInfo's own
		/// values, but a missing &lt;count&gt; throws.
		/// </summary>
		public static Galsabex.Payments.VTS.R100.POSTypes.BeepInfo BeepInfoFromXml(XmlNode beepNode)
		{
			Galsabex.Payments.VTS.R100.POSTypes.BeepInfo beepInfo = null;
			if (beepNode != null)
			{
				beepInfo = new Galsabex.Payments.VTS.R100.POSTypes.BeepInfo();
				if (beepNode["initial-wait"] != null)
				{
					beepInfo.InitialWait = TimeSpan.FromSeconds(double.Parse(beepNode["initial-wait"].InnerText, CultureInfo.InvariantCulture));
				}
				beepInfo.NumBeeps = int.Parse(beepNode["count"].InnerText);
				if (beepNode["interval"] != null)
				{
					beepInfo.BeepInterval = TimeSpan.FromSeconds(double.Parse(beepNode["interval"].InnerText, CultureInfo.InvariantCulture));
				}
			}
			return beepInfo;
		}
		#endregion
	}

	public abstract class VTSLinkResponse : VTSLinkMessage
	{
		public string GenerateResponseWrapper(string innerText)
		{
			// Same rule as the request wrapper: the ID goes into the quoted attribute unescaped.
			string outerXml = "<pipa-response requestID='" + RequestID + "'>";
			outerXml += innerText;
			outerXml += "</pipa-response>";
			return outerXml;
		}
	}
	#endregion

	#region Exceptions
	public class InvalidVTSLinkMessageException : Exception
	{
		/// <param name="message">Message indicating what went wrong</param>
		public InvalidVTSLinkMessageException(string message) : base(message){}
	}
	#endregion
}
