/*
 * Carries a list dialog request between the VTS link XML message, this object's fields and a
 * POSListDialog. The request holds a prompt, a list of string items and a default index. FromXml
 * fills the fields from the first child of the given node and then hands the node to the base
 * class. ToXml writes a list-dialog element wrapped by GenerateRequestWrapper and refuses an empty
 * item list. CreateDialog and FromDialog copy the same values to and from the POS dialog, and
 * CreateResponse makes the matching dialog response.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;
using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11 {
	public class VTSLinkListDialogRequest : VTSLinkDialogRequest {

		#region Members
	
		private string title_;
		private PromptInfo promptInfo_ = new PromptInfo();
		private BeepInfo beepInfo_ = new BeepInfo();
		/// <summary>
		/// Meant to hold strings: ToXml and CreateDialog cast each element to string.
		/// </summary>
		private ArrayList items_ = new ArrayList();
		/// <summary>
		/// Index into items_ that this class stores and sends without a range check. It is 0 on a
		/// new instance unless it is set or read from XML.
		/// </summary>
		private int defaultItem_;
		private TimeSpan timeOut_;

		#endregion
		#region Methods

		public VTSLinkListDialogRequest() {}

		
		public VTSLinkListDialogRequest(string requestID, string dialogTitle, PromptInfo promptInfo, 
			TimeSpan timeOut)
		{
			this.RequestID = requestID;
			this.title_ = dialogTitle;
			this.promptInfo_ = promptInfo;
			this.timeOut_ = timeOut;
		}
		
		/// <summary>
		/// Append an item to the item list.
		/// </summary>
		public void AppendItem (string item)
		{
			// A null item is dropped, so no null entry is added through this method.
			if (item != null)
				this.items_.Add(item);
		}
		public override void FromXml(XmlNode node)
		{
			try
			{
				XmlNode child = node.FirstChild;
				this.title_ = child["title"].InnerText;
				XmlNode prompt = child["prompt"];
				string promptText = prompt["text"].InnerText;
				string summaryText = null;
				if (prompt["summary-text"] != null)
					summaryText = prompt["summary-text"].InnerText;
				TextAlignment alignment = AlignText.GetAlignmentEnum(prompt["align"].InnerText);
				string type = prompt["type"].InnerText;
				this.promptInfo_ = new PromptInfo(promptText, summaryText, alignment, type);
				XmlNode items = child["items"];
				// The inner text of each child becomes one item, appended after any items already
				// held. An empty items element is accepted here.
				foreach (XmlNode itemNode in items.ChildNodes)
				{
					this.items_.Add(itemNode.InnerText);
				}
				// default-item is optional. When it is absent, the previous value is kept, which
				// is 0 on a new instance.
				if (child["default-item"] != null)
					this.defaultItem_ = int.Parse(child["default-item"].InnerText);
				BeepInfo bi = BeepInfoFromXml(child["beep"]);
				if (bi != null)
					this.beepInfo_ = bi;
				string timeout = child["timeout"].InnerText;
				this.timeOut_ = TimeSpan.FromSeconds(Double.Parse(timeout, CultureInfo.InvariantCulture));
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("Cannot read from xml - format error.");
			}
			base.FromXml(node);
		}

		public override string ToXml()
		{
			string message = "<list-dialog><title>"+ NormaliseXML(this.title_) + "</title>"; 
			
			message += "<prompt><text>" + NormaliseXML(this.promptInfo_.PromptText) + "</text>";
			message += "<summary-text>" + NormaliseXML(this.promptInfo_.SummaryText) + "</summary-text>";
			message += "<align>" + AlignText.GetAlignmentText(this.promptInfo_.Alignment) + "</align>";
			message += "<type>" + NormaliseXML(this.promptInfo_.Type) + "</type></prompt>";
			
			// Writing needs at least one item, although FromXml accepts none. This throw is not
			// inside a try, so it reaches the caller as is.
			if (this.items_.Count >= 1)
			{
				message += "<items>";
				foreach (string item in this.items_)
				{
					message += "<item>" + NormaliseXML(item) + "</item>";						
				}
				message += "</items>";
			}
			else
				throw new InvalidVTSLinkMessageException("cannot read xml - format error");

			// Always written, so a list read without default-item is sent with 0 or whatever value
			// was held.
			message += "<default-item>" + this.defaultItem_.ToString() + "</default-item>";
			AddBeepInfoToXml(ref message, beepInfo_);
				
			message += "<timeout>" + this.timeOut_.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "</timeout></list-dialog>";

			return GenerateRequestWrapper(message);
		}

		public override VTSLinkResponse CreateResponse()
		{
			VTSLinkDialogResponse response = new VTSLinkDialogResponse();
			response.RequestID = this.RequestID;
			return response;
		}

		#endregion

		#region POSDialog Conversion

		public override POSDialog CreateDialog() 
		{ 
			POSListDialog dialog = new POSListDialog(this.title_, 
				this.promptInfo_, this.beepInfo_, this.timeOut_);
			foreach (string item in
				this.items_)
				dialog.AddItem(item);
			dialog.DefaultIndex = this.defaultItem_;
			return dialog;
		}
		public override void FromDialog(POSDialog dialog) 
		{ 
			try
			{
				POSListDialog lDialog = (POSListDialog)dialog;
				title_ = lDialog.Title;
				promptInfo_ = lDialog.Prompt;
				timeOut_ = lDialog.Timeout;
				beepInfo_ = lDialog.BeepInfo;
				defaultItem_ = lDialog.DefaultIndex;
				// Replaces the item list with the dialog's.
				items_ = lDialog.Items;
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("Incorrect POSDialog format.");
			}
		}
		#endregion


		#region Properties

		public string DialogTitle
		{
			get { return this.title_; }
			set { this.title_ = value; }
		}
		public PromptInfo Prompt
		{
			get { return this.promptInfo_; }
			set { this.promptInfo_ = value; }
		}
		
		public BeepInfo Beep
		{
			get { return this.beepInfo_; }
			set { this.beepInfo_ = value; }
		}
		public TimeSpan TimeOut
		{
			get { return this.timeOut_; }
			set { this.timeOut_ = value; }
		}

		public ArrayList Items
		{
			// Has no setter: only FromDialog replaces the list, though callers can change its
			// contents through this reference.
			get { return this.items_; }
		}
		public int DefaultIndex
		{
			get { return this.defaultItem_; }
			set { this.defaultItem_ = value; }
		}
		#endregion
	}
}
