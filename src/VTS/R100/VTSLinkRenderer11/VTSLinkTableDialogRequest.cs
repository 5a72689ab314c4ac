using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Common;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Used to show a tabular dialog with selectable columns and single row on a tPOS device. The user
	/// response is the value of the user input field (if present).
	/// </summary>
	public class VTSLinkTableDialogRequest : VTSLinkDialogRequest
	{
		#region Members

		/// <summary>
		/// The title of the dialog shown on the tPOS device.
		/// </summary>
		private string title_;

		/// <summary>
		/// Defines the timeout applied to the user's response.
		/// </summary>
		private TimeSpan timeOut_;

		/// <summary>
		/// Defines the icon which appears on the dialog.
		/// </summary>
		private IconType icon_;

		/// <summary>
		/// The <see cref="PromptInfo">prompt</see> displayed to the user.
		/// </summary>
		private PromptInfo promptInfo_ = new PromptInfo();

		/// <summary>
		/// The beeb alert.
		/// </summary>
		private BeepInfo beepInfo_ = new BeepInfo();

		/// <summary>
		/// <see cref="TableHeaderInfo">column headers</see> for table.
		/// </summary>
		private ArrayList columns_ = new ArrayList();

		/// <summary>
		/// Ordered <see cref="TableCellInfo">cell</see> values for table.
		/// </summary>
		private ArrayList cells_ = new ArrayList();

		#endregion

		#region Constructors

		/// <summary>
		/// Default contructor , use to instantiate table dialog request
		/// </summary>
		public VTSLinkTableDialogRequest() { }

		/// <summary>
		/// Use to instantiate a table dialog request.
		/// </summary>
		/// <param name="requestID"></param>
		/// <param name="dialogTitle">Title of dialog displayed on tPOS device.</param>
		/// <param name="promptInfo">Prompt displayed to the user.</param>
		/// <param name="timeOut">Applied to the user's response.</param>
		public VTSLinkTableDialogRequest(string requestID, string dialogTitle,
			PromptInfo promptInfo, TimeSpan timeOut)
		{
			RequestID = requestID;

			title_ = dialogTitle;
			promptInfo_ = promptInfo;
			timeOut_ = timeOut;
		}

		#endregion
		#region Overriden Methods

		/// <summary>
		/// Constructs a Table Dialog Request object from the XML node supplied.
		/// </summary>
		/// <param name="node">XML representation of a Table Dialog Request. This should become a "Table-dialog element
		/// when the the first child node is skipped.</param>
		public override void FromXml(XmlNode node)
		{
			try
			{
				// The first child is the table-dialog element; everything below is read relative
				// to it, not to the wrapper node passed in.
				XmlNode root = node.FirstChild;

				//read the dialog title.
				title_ = root["title"].InnerText;

				XmlNode promptNode = root["prompt"];

				//read and set the prompt text.
				string promptText = promptNode["text"].InnerText;

				//read and set the Summary Text
				string summaryText = null;
				// Summary text is optional and stays null when absent, while title, prompt text,
				// align and type are required and throw if missing.
				if (promptNode["summary-text"] != null)
				{
					summaryText = promptNode["summary-text"].InnerText;
				}

				//read and set the alignment.
				TextAlignment alignment = AlignText.GetAlignmentEnum(promptNode["align"].InnerText);

				string promptType = promptNode["type"].InnerText;

				this.promptInfo_ = new PromptInfo(promptText, summaryText, alignment, promptType);

				if (root["icon"] != null)
				{
					// Icon is optional; when absent icon_ keeps its previous value, which on a new
					// instance is the enum default.
					icon_ = (IconType)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(IconType), root["icon"].InnerText);
				}

				XmlNode columns = root["columns"];
				// Columns are required: a missing columns element makes this loop throw, which
				// surfaces as a format error.
				foreach (XmlNode column in columns.ChildNodes)
				{
					TableHeaderInfo thi = new TableHeaderInfo();

					thi.Text = column["text"].InnerText;
					if (column["align"] != null)
					{
						thi.Alignment = AlignText.GetAlignmentEnum(column["align"].InnerText);
					}

					columns_.Add(thi);
				}

				// Rows are optional; an empty or absent rows element leaves the cell list
				// unchanged.
				if (root["rows"] != null)
				{
					XmlNode cells = root["rows"];
					if (cells.ChildNodes.Count > 0)
					{
						foreach (XmlNode cell in cells.ChildNodes)
						{
							TableCellInfo tci = new TableCellInfo();
							string cellText = cell["text"].InnerText;

							if (cell["align"] != null)
							{
								tci.Alignment = AlignText.GetAlignmentEnum(cell["align"].InnerText);
							}

							if (cell["style"] != null)
							{
								string cellStyle = cell["style"].InnerText;
								tci.Style = (TableCellStyle)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(TableCellStyle), cellStyle);
							}

							// Text is set after alignment and style so an invalid style aborts the
							// read before the cell is added.
							tci.Text = cellText;

							cells_.Add(tci);
						}
					}
				}

				// A null beep result keeps the existing beep instance rather than clearing it.
				BeepInfo beep = BeepInfoFromXml(root["beep"]);
				if (beep != null)
				{
					beepInfo_ = beep;
				}

				string timeout = root["timeout"].InnerText;
				// Timeout is whole or fractional seconds, e.g. "2.5" becomes 2500 ms, with a point
				// in any culture.
				timeOut_ = TimeSpan.FromSeconds(double.Parse(timeout, CultureInfo.InvariantCulture));

			}
			catch
			{
				// Any missing element or bad value is reported as one format error, so the base
				// wrapper is read only when the body parsed fully.
				throw new InvalidVTSLinkMessageException("Cannot read from xml - format error.");
			}

			base.FromXml(node);
		}

		/// <summary>
		/// Generates an Xml string version of this object.
		/// </summary>
		/// <returns></returns>
		public override string ToXml()
		{
			try
			{
				string requestXml = "<table-dialog>";
				requestXml = requestXml + "<title>" + NormaliseXML(title_) + "</title>";
				requestXml = requestXml + "<prompt>";
				requestXml = requestXml + "<text>" + NormaliseXML(promptInfo_.PromptText) + "</text>";
				requestXml = requestXml + "<summary-text>" + NormaliseXML(promptInfo_.SummaryText) + "</summary-text>";
				requestXml = requestXml + "<align>" + AlignText.GetAlignmentText(promptInfo_.Alignment) + "</align>";
				requestXml = requestXml + "<type>" + NormaliseXML(promptInfo_.Type) + "</type>";
				requestXml = requestXml + "</prompt>";

				// The icon element is written only when it differs from None, so None round-trips
				// as an absent element.
				if (icon_.ToString() != IconType.None.ToString())
				{
					requestXml = requestXml + "<icon>" + icon_.ToString() + "</icon>";
				}

				requestXml += "<columns>";
				if (columns_.Count > 0)
				{
					foreach (TableHeaderInfo header in columns_)
					{
						requestXml += "<column>";
						// A null header still emits an empty column element so the column count on
						// the wire matches the list.
						if (header != null)
						{
							requestXml = requestXml + "<text>" + NormaliseXML(header.Text) + "</text>";
							requestXml = requestXml + "<align>" + AlignText.GetAlignmentText(header.Alignment) + "</align>";
						}
						requestXml += "</column>";
					}
				}

				requestXml += "</columns>";

				requestXml += "<rows>";
				if (cells_.Count > 0)
				{
					foreach (TableCellInfo cell in cells_)
					{
						requestXml += "<cell>";
						requestXml = requestXml + "<text>" + NormaliseXML(cell.Text) + "</text>";
						requestXml = requestXml + "<align>" + AlignText.GetAlignmentText(cell.Alignment) + "</align>";
						// Style is written as its enum name, which is the form FromXml parses
						// back.
						requestXml = requestXml + "<style>" + cell.Style.ToString() + "</style>";
						requestXml += "</cell>";
					}
				}

				requestXml += "</rows>";

				AddBeepInfoToXml(ref requestXml, beepInfo_);

				// TotalSeconds keeps fractions, e.g. 90 seconds writes "90" and 1.5 seconds writes
				// "1.5".
				requestXml = requestXml + "<timeout>" + timeOut_.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "</timeout></table-dialog>";

				return GenerateRequestWrapper(requestXml);
			}
			catch
			{
				// Failures while building, such as a null prompt, become the same message
				// exception the reader uses.
				throw new InvalidVTSLinkMessageException("Cannot read xml - format error.");
			}
		}

		/// <summary>
		/// Sets the cell content and used by the tpos to display a cell in the table.
		/// </summary>
		/// <param name="cell">The cell to append to the table dialog.</param>
		public void AppendCell(TableCellInfo cell)
		{
			if (cell != null)
			{
				cells_.Add(cell);
			}
		}

		/// <summary>
		/// Sets the header content and used by the tpos to display the header in columns.
		/// </summary>
		/// <param name="header">The header to append.</param>
		public void AppendHeader(TableHeaderInfo header)
		{
			if (header != null)
			{
				columns_.Add(header);
			}
		}

		/// <summary>
		/// Create a VTSLinkDialogResponse object.
		/// </summary>
		/// <returns></returns>
		public override VTSLinkResponse CreateResponse()
		{
			VTSLinkDialogResponse response = new VTSLinkDialogResponse();
			response.RequestID = this.RequestID;
			return response;
		}

		/// <summary>
		/// Create a POSDialog representation of this object.
		/// </summary>
		/// <returns><see cref="POSDialog"/></returns>
		public override POSDialog CreateDialog()
		{
			POSTableDialog dlg;

			try
			{
				 // Headers and cells are added in list order, which is the order the device shows
				 // them.
				 dlg = new POSTableDialog(this.title_, this.promptInfo_, this.beepInfo_, this.timeOut_);
				dlg.IconType = this.icon_;

				foreach (TableHeaderInfo header in columns_)
				{
					dlg.AddHeader(header);
				}

				foreach (TableCellInfo cell in cells_)
				{
					dlg.AddCell(cell);
				}

			}
			catch
			{
				throw new InvalidVTSLinkMessageException("Incorrect request format.");
			}

			return dlg;
		}

		/// <summary>
		/// Converts a POSDialog object into a VTSLinkTableDialogRequest object
		/// </summary>
		/// <param name="dialog"></param>
		public override void FromDialog(POSDialog dialog)
		{
			try
			{
				POSTableDialog tableDialog = (POSTableDialog)dialog;
				title_ = tableDialog.Title;
				promptInfo_ = tableDialog.Prompt;
				timeOut_ = tableDialog.Timeout;
				beepInfo_ = tableDialog.BeepInfo;
				icon_ = tableDialog.IconType;
				// The lists are taken by reference, so later changes to the dialog's Headers or
				// Cells show up in this request.
				columns_ = tableDialog.Headers;
				cells_ = tableDialog.Cells;
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("Incorrect POSDialog format.");
			}
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the title of the dialog.
		/// </summary>
		public string DialogTitle
		{
			get
			{
				return title_;
			}
			set
			{
				title_ = value;
			}
		}

		/// <summary>
		/// Gets or sets the prompt information.
		/// </summary>
		public PromptInfo Prompt
		{
			get
			{
				return promptInfo_;
			}
			set
			{
				promptInfo_ = value;
			}
		}

		/// <summary>
		/// Gets or sets the beep information.
		/// </summary>
		public BeepInfo Beep
		{
			get
			{
				return beepInfo_;
			}
			set
			{
				beepInfo_ = value;
			}
		}

		/// <summary>
		/// Gets the Time interval to wait for a response from the tPOS before returning a time out response.
		/// </summary>
		public TimeSpan TimeOut
		{
			get
			{
				return timeOut_;
			}
			set
			{
				timeOut_ = value;
			}
		}

		/// <summary>
		/// Gets or sets the icon type to be shown on the dialog.
		/// </summary>
		public IconType Icon
		{
			get
			{
				return icon_;
			}
			set
			{
				icon_ = value;
			}
		}

		/// <summary>
		/// Gets the columns of the table.  Columns cannot be modified via this collection right now.
		/// </summary>
		public ArrayList Columns
		{
			get
			{
				return columns_;
			}
		}

		/// <summary>
		/// Gets the cells of the table.
		/// </summary>
		public ArrayList Cells
		{
			get
			{
				return cells_;
			}
		}

		#endregion
	}
}
