/*
 * Carries a card-swipe dialog request between three forms: the VTS link XML message, this object's
 * fields, and a POSCardSwipeDialog. FromXml fills the fields from the first child of the given
 * node and then passes the node to the base class. ToXml writes the same values back as a
 * card-swipe-dialog element, wrapped by GenerateRequestWrapper. CreateDialog and FromDialog copy
 * title, prompt, beep, timeout and the manual PAN flag to and from the POS dialog. CreateResponse
 * makes the matching dialog response.
 */
using System;
using System.Globalization;
using System.Xml;
using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11 {
	public class VTSLinkCardSwipeDialogRequest : VTSLinkDialogRequest {

		#region Members
	
		private string title_;
		private TimeSpan timeOut_;
		private bool allowManPAN_;
		private PromptInfo promptInfo_ = new PromptInfo();
		/// <summary>
		/// Starts as a fresh BeepInfo, so the constructor that takes no beep, or a message whose
		/// beep data yields null, still leaves a value for ToXml and CreateDialog.
		/// </summary>
		private BeepInfo beepInfo_ = new BeepInfo();
		#endregion


		#region Methods

		public VTSLinkCardSwipeDialogRequest() {}

		
		public VTSLinkCardSwipeDialogRequest(string requestID, string dialogTitle, PromptInfo promptInfo, 
			bool ManualPANEntry, TimeSpan timeOut)
		{
			this.RequestID = requestID;
			this.title_ = dialogTitle;
			this.promptInfo_ = promptInfo;
			this.allowManPAN_ = ManualPANEntry;
			this.timeOut_ = timeOut;

		}

		public VTSLinkCardSwipeDialogRequest(string requestID, string dialogTitle, PromptInfo promptInfo, 
			bool ManualPANEntry, BeepInfo beep, TimeSpan timeOut)
		{
			this.RequestID = requestID;
			this.title_ = dialogTitle;
			this.promptInfo_ = promptInfo;
			this.allowManPAN_ = ManualPANEntry;
			this.beepInfo_ = beep;
			this.timeOut_ = timeOut;

		}


		public override void FromXml(XmlNode node)
		{
			try
			{
				// The dialog element is the first child of node. A missing element below makes the
				// indexer return null and the next InnerText throw, and the catch turns that into
				// InvalidVTSLinkMessageException.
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
				// Boolean.Parse accepts True or False in any letter case, which matches what ToXml
				// writes when it concatenates the bool.
				this.allowManPAN_ = Boolean.Parse(child["allow-man-PAN"].InnerText);
				BeepInfo bi = BeepInfoFromXml(child["beep"]);
				if (bi != null)
					this.beepInfo_ = bi;
				string timeout = child["timeout"].InnerText;
				// Seconds may be fractional and are read with a point separator whatever the
				// culture, so 0.5 becomes a 500 ms TimeSpan.
				this.timeOut_ = TimeSpan.FromSeconds(Double.Parse(timeout, CultureInfo.InvariantCulture));
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("Cannot read from xml - format error.");
			}
			// Runs outside the try, so errors from the base class reach the caller unwrapped, and
			// only after this class's own fields are set.
			base.FromXml(node);
		}

		public override string ToXml()
		{
			string message = "<card-swipe-dialog>"; 
			message += "<title>" + NormaliseXML(this.title_) + "</title>";
			message += "<prompt><text>" + NormaliseXML(this.promptInfo_.PromptText) + "</text>";
			message += "<summary-text>" + NormaliseXML(this.promptInfo_.SummaryText) + "</summary-text>";
			message += "<align>" + AlignText.GetAlignmentText(this.promptInfo_.Alignment) + "</align>";
			message += "<type>" + NormaliseXML(this.promptInfo_.Type) + "</type></prompt>";

			message += "<allow-man-PAN>" + this.allowManPAN_ + "</allow-man-PAN>";
			AddBeepInfoToXml(ref message, beepInfo_);
			
			// TotalSeconds gives back the form FromXml reads: a 45 s timeout is written as 45, and
			// 1.5 s as 1.5.
			message += "<timeout>" + this.timeOut_.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "</timeout></card-swipe-dialog>";

			return GenerateRequestWrapper(message);
		}

		public override VTSLinkResponse CreateResponse()
		{
			VTSLinkDialogResponse response = new VTSLinkDialogResponse();
			// The response carries this request's ID so the two can be matched.
			response.RequestID = this.RequestID;
			return response;
		}

		#endregion


		#region POSDialog Conversion

		public override POSDialog CreateDialog() 
		{ 
			POSCardSwipeDialog dialog = new POSCardSwipeDialog(this.title_, 
				this.promptInfo_, this.beepInfo_, this.timeOut_, this.allowManPAN_);
			return dialog;
		}
		public override void FromDialog(POSDialog dialog) 
		{ 
			try
			{
				// A dialog of another type fails this cast, and a null dialog fails on the first
				// property read; both become InvalidVTSLinkMessageException.
				POSCardSwipeDialog cardDialog = (POSCardSwipeDialog)dialog;
				this.title_ = cardDialog.Title;
				this.promptInfo_ = cardDialog.Prompt;
				this.timeOut_ = cardDialog.Timeout;
				this.beepInfo_ = cardDialog.BeepInfo;
				this.allowManPAN_ = cardDialog.AllowManualPAN;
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
		public bool ManualPANEntry
		{
			get { return this.allowManPAN_; }
			set { this.allowManPAN_ = value; }
		}
		#endregion
	}
}
