/*
 * Carries an input dialog request, with its list of input fields, between the VTS link XML
 * message, this object's fields and a POSInputDialog. FromXml reads title, prompt, each field,
 * beep and timeout from the first child of the given node, then passes the node to the base class.
 * ToXml writes them back inside an input-dialog element wrapped by GenerateRequestWrapper, and it
 * refuses a request with no fields. CreateDialog and FromDialog move the same values to and from
 * the POS dialog, and CreateResponse makes the matching dialog response.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;
using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.VTS.R100.POSTypes;
using VTSEnum = Galsabex.Payments.Core.DeviceIndependent.Enum;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11 {
	public class VTSLinkInputDialogRequest : VTSLinkDialogRequest {

		#region Members
		private string title_;
		private PromptInfo promptInfo_ = new PromptInfo();
		private BeepInfo beepInfo_ = new BeepInfo();
		private TimeSpan timeOut_;
		/// <summary>
		/// Meant to hold InputField objects: ToXml and CreateDialog cast each element to InputField
		/// and fail on anything else.
		/// </summary>
		private ArrayList fields_ = new ArrayList();

		#endregion


		#region Methods

		public VTSLinkInputDialogRequest() {}

		
		public VTSLinkInputDialogRequest(string requestID, string dialogTitle, PromptInfo promptInfo, 
			TimeSpan timeOut)
		{
			this.RequestID = requestID;
			this.title_ = dialogTitle;
			this.promptInfo_ = promptInfo;
			this.timeOut_ = timeOut;
		}
		
		public VTSLinkInputDialogRequest(string requestID, string dialogTitle, PromptInfo promptInfo, 
			BeepInfo beep, TimeSpan timeOut)
		{
			this.RequestID = requestID;
			this.title_ = dialogTitle;
			this.promptInfo_ = promptInfo;
			this.timeOut_ = timeOut;
			this.beepInfo_ = beep;
		}
		/// <summary>
		/// Append an InputField instance to the inputfield array.
		/// </summary>
		public void AppendField (InputField field)
		{
			// A null field is dropped, so no null entry is added through this method.
			if (field != null)
				this.fields_.Add(field);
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
				XmlNode fields = child["fields"];
				// Every child of the fields element is read as one field and appended to any
				// fields already held, so reading into an instance that has fields adds to them.
				// Each field needs label, type, minsize, maxsize and default elements, or the read
				// fails as a format error.
				foreach (XmlNode fieldNode in fields.ChildNodes)
				{
					string fieldLabel = fieldNode["label"].InnerText;
					string fieldType = fieldNode["type"].InnerText;
					// ToXml writes the field type as the enum member's name, and that text is what
					// is handed to VTSEnum.Parse here.
					InputFieldType inputFieldType = (InputFieldType)VTSEnum.Parse(typeof(InputFieldType), fieldType); 
					int minSize = int.Parse(fieldNode["minsize"].InnerText.ToString());
					int maxSize = int.Parse(fieldNode["maxsize"].InnerText.ToString());
					string defValue = fieldNode["default"].InnerText;
					this.fields_.Add(new InputField(fieldLabel, inputFieldType, minSize, maxSize, defValue));
				}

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
			try
			{
				string message = "<input-dialog><title>" + NormaliseXML(this.title_) + "</title>";
				
				message += "<prompt><text>" + NormaliseXML(this.promptInfo_.PromptText) + "</text>";
				message += "<summary-text>" + NormaliseXML(this.promptInfo_.SummaryText) + "</summary-text>";
				message += "<align>" + AlignText.GetAlignmentText(this.promptInfo_.Alignment) + "</align>";
				message += "<type>" + NormaliseXML(this.promptInfo_.Type) + "</type></prompt>";

				// A request without fields is refused. The throw below is caught by this method's
				// own catch, so the caller sees the general format-error exception instead.
				if (this.fields_.Count >= 1)
				{
					message += "<fields>";
					foreach (InputField field in this.fields_)
					{
						message += "<field><label>" + NormaliseXML(field.Label) + "</label>";
						message += "<type>" + field.FieldType + "</type>";
						message += "<minsize>" + field.MinFieldLength.ToString() + "</minsize>";
						message += "<maxsize>" + field.MaxFieldLength.ToString() + "</maxsize>";
						message += "<default>" + NormaliseXML(field.DefaultValue) + "</default></field>";
					}
					message += "</fields>";
				}
				else
					throw new InvalidVTSLinkMessageException("Cannot read xml - format error");

				AddBeepInfoToXml(ref message, beepInfo_);
				
				message += "<timeout>" + this.timeOut_.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "</timeout></input-dialog>";

				return GenerateRequestWrapper(message);
			}
			catch
			{
				// Replaces any failure while building the message, including an empty field list
				// or a non-InputField entry, with one exception type.
				throw new InvalidVTSLinkMessageException("Incorrect xml - format error.");
			}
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
			POSInputDialog dialog = new POSInputDialog(this.title_, 
				this.promptInfo_, this.beepInfo_, 
				this.timeOut_);
			// Adding the fields is guarded so that a list entry that is not an InputField, or an
			// exception from AddField, surfaces as InvalidVTSLinkMessageException.
			try
			{
				foreach (InputField field in this.fields_)
				{
					dialog.AddField(field);
				}
				return dialog;
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("Incorrect InputFields format.");
			}
		}
		public override void FromDialog(POSDialog dialog) 
		{ 

			try
			{
				POSInputDialog ipDialog = (POSInputDialog)dialog;
				title_ = ipDialog.Title;
				promptInfo_ = ipDialog.Prompt;
				timeOut_ = ipDialog.Timeout;
				beepInfo_ = ipDialog.BeepInfo;
				// The field list now comes from the dialog and replaces the one this request held,
				// instead of being merged with it.
				fields_ = ipDialog.Fields;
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

		public ArrayList InputFields
		{
			get { return this.fields_; }
			set { this.fields_ = value; }
		}
		#endregion
	}
}
