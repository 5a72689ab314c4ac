/*
 * Carries a show-message dialog request between the VTS link XML message, this object's fields and
 * a POSMessageDialog. The request holds a prompt, buttons, an optional icon and an optional
 * activity indicator. FromXml reads these from the first child of the given node and then hands
 * the node to the base class. ToXml writes a show-message-dialog element wrapped by
 * GenerateRequestWrapper. When icon or activity indicator is absent on read, the field keeps its
 * previous value. CreateDialog and FromDialog copy the same values to and from the POS dialog, and
 * CreateResponse makes the matching dialog response.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;
using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.VTS.R100.POSTypes;
using VTSEnum = Galsabex.Payments.Core.DeviceIndependent.Enum;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11 {
	public class VTSLinkShowMessageDialogRequest : VTSLinkDialogRequest {

		#region Members
	
		private string				title_ = "";
		private PromptInfo			promptInfo_ = new PromptInfo();
		/// <summary>
		/// Meant to hold ButtonInfo objects: ToXml and CreateDialog cast each element to
		/// ButtonInfo.
		/// </summary>
		private ArrayList			buttonInfo_ = new ArrayList();
		/// <summary>
		/// Stays at the enum's default value when no icon element has been read or set.
		/// </summary>
		private IconType			icon_;
		private bool				activityIndicator_;
		private BeepInfo			beepInfo_ = new BeepInfo();
		private TimeSpan			timeOut_;

		#endregion


		#region Methods

		public VTSLinkShowMessageDialogRequest() {}

		
		public VTSLinkShowMessageDialogRequest(string requestID, string dialogTitle, PromptInfo prompt,
			TimeSpan timeOut)
		{
			this.RequestID = requestID;
			this.title_ = dialogTitle;
			this.promptInfo_ = prompt;
			this.timeOut_ = timeOut;
		}

		/// <summary>
		/// Append a ButtonInfo instance to the ButtonInfo array.
		/// </summary>
		public void AppendButton(ButtonInfo button)
		{
			// A null button is ignored, so no null entry is added through this method.
			if (button != null)
				this.buttonInfo_.Add(button);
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
				//ButtonInfo Node
				XmlNode buttonsInfo = child["buttons"];
				if (buttonsInfo.ChildNodes.Count > 0)
					foreach (XmlNode buttonNode in buttonsInfo.ChildNodes)
					{
						string label = buttonNode["label"].InnerText;
						string code = buttonNode["code"].InnerText;
						this.buttonInfo_.Add(new ButtonInfo(label, code));
					}

				if (child["icon"] != null)
				{
					// ToXml writes the icon as the member's name, and that text is what is parsed
					// here.
					this.icon_ = (IconType)VTSEnum.Parse(typeof(IconType), child["icon"].InnerText);
				}
				if (child["show-activity-indicator"] != null)
					this.activityIndicator_ = bool.Parse(child["show-activity-indicator"].InnerText);
				BeepInfo bi = BeepInfoFromXml(child["beep"]);
				if (bi != null)
					this.beepInfo_ = bi;
				string timeout = child["timeout"].InnerText;
				// The timeout is given in seconds and may be fractional, so "2.5" becomes 2500 ms.
				// The decimal separator is a point in any culture.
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
			string message = "<show-message-dialog>";
			message += "<title>" + NormaliseXML(this.title_) + "</title>";
			message += "<prompt><text>" + NormaliseXML(this.promptInfo_.PromptText) + "</text>";
			message += "<summary-text>" + NormaliseXML(this.promptInfo_.SummaryText) + "</summary-text>";
			message += "<align>" + AlignText.GetAlignmentText(this.promptInfo_.Alignment) + "</align>";
			message += "<type>" + NormaliseXML(this.promptInfo_.Type) + "</type></prompt>";

			// The buttons element is always written because FromXml requires it. It is empty when
			// there are no buttons or the list is null.
			message += "<buttons>";
			if (this.buttonInfo_ != null)
			{
				foreach(ButtonInfo button in this.buttonInfo_)
				{
					message += "<button><label>" + NormaliseXML(button.Label) + "</label>";
					message += "<code>" + NormaliseXML(button.Code) + "</code></button>";
				}
			}
			
			message += "</buttons>";
			// The icon is compared by name, so only a member named None is left out. On read, the
			// missing element leaves the icon at its default.
			if (this.icon_.ToString() != "None")
				message += "<icon>" + this.icon_.ToString() + "</icon>";
			// Only a true indicator is written. False is conveyed by leaving the element out,
			// which FromXml treats as no change.
			if (this.activityIndicator_)
				message += "<show-activity-indicator>" + this.activityIndicator_ + 
					"</show-activity-indicator>";
			AddBeepInfoToXml(ref message, beepInfo_);
				
			message += "<timeout>" + this.timeOut_.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "</timeout></show-message-dialog>";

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
			POSMessageDialog dialog = new POSMessageDialog(this.title_, this.promptInfo_,
				this.beepInfo_, this.timeOut_);
			foreach (ButtonInfo button in buttonInfo_)
				dialog.AddButton(button);
			dialog.IconType = this.icon_;
			dialog.UseProgressIndicator = this.activityIndicator_;
			return dialog;
		}
		public override void FromDialog(POSDialog dialog) 
		{ 
			try
			{
				POSMessageDialog pmDialog = (POSMessageDialog)dialog;
				title_ = pmDialog.Title;
				promptInfo_ = pmDialog.Prompt;
				timeOut_ = pmDialog.Timeout;
				beepInfo_ = pmDialog.BeepInfo;
				// Buttons now come from the dialog and replace the list held before.
				buttonInfo_ = pmDialog.Buttons;
				icon_ = pmDialog.IconType;
				activityIndicator_ = pmDialog.UseProgressIndicator;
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
		public ArrayList Buttons
		{
			get { return this.buttonInfo_; }
			set { this.buttonInfo_ = value; }
		}
		public IconType Icon
		{
			get { return this.icon_; }
			set { this.icon_ = value; }
		}
		public bool ActivityIndicator
		{
			get { return this.activityIndicator_; }
			set { this.activityIndicator_ = value; }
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
		#endregion
	}
}
