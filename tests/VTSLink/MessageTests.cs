/*
 * Each sample XML message is parsed with CreateMessage, written to bytes with a header, and read
 * back by checking the header's length and parsing only the body; the copy must keep its type,
 * request ID and XML. Dialog requests are also turned into POS dialogs and rebuilt from them. One
 * test sets the thread culture to German and restores it afterwards. Malformed headers and bodies
 * must raise the specific exceptions asserted here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Galsabex.Payments.Core;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.VTSLinkRenderer11;
using Xunit;

namespace Galsabex.Payments.Tests.VTSLink
{
	public class MessageTests
	{
		/// <summary>
		/// Shared by every dialog sample. The escaped ampersand must come back decoded as "Choose
		/// &amp; go", and its only "left" is the alignment value, which the malformed-body test
		/// turns into "middle".
		/// </summary>
		const string Prompt = "<prompt><text>Choose &amp; go</text><summary-text>Sum</summary-text><align>left</align><type>Normal</type></prompt>";

		/// <summary>
		/// Tests pick entries by position, so the order matters: 4 is the ping, 8 the receipt
		/// print, 12 to 16 the five dialog requests, and 17 the dialog result.
		/// </summary>
		static readonly string[] Messages = new string[]
		{
			"<pipa-request requestID='ReqID1'><start-session><type>Standard</type><vtfs-version>3.1</vtfs-version><terminal-name>T01</terminal-name><pos-label>LANE1</pos-label><session-arg name='Operator'>42</session-arg></start-session></pipa-request>",
			"<pipa-response requestID='ReqID1'><start-session><result-code>FAILED</result-code><result-text>No terminal</result-text></start-session></pipa-response>",
			"<pipa-request requestID='ReqID2'><execute-function><argument name='Function'>Purchase</argument><argument name='Amount'>1000</argument></execute-function></pipa-request>",
			"<pipa-response requestID='ReqID2'><execute-function><result name='ResponseCode'>00</result><result name='Text'>APPROVED</result></execute-function></pipa-response>",
			"<pipa-request requestID='ReqID4'><ping><lifetime>10</lifetime></ping></pipa-request>",
			"<pipa-response requestID='ReqID4'><ping/></pipa-response>",
			"<pipa-request requestID='ReqID9'><end-session/></pipa-request>",
			"<pipa-response requestID='ReqID9'><end-session/></pipa-response>",
			"<pipa-request requestID='S1'><print-receipt><receipt-data>TOTAL 10.00</receipt-data><receipt-type>merchant</receipt-type></print-receipt></pipa-request>",
			"<pipa-response requestID='S1'><print-receipt><printed-ok>FAILED</printed-ok></print-receipt></pipa-response>",
			"<pipa-request requestID='S2'><cancel-dialog/></pipa-request>",
			"<pipa-response requestID='S2'><cancel-dialog><result>OK</result></cancel-dialog></pipa-response>",
			"<pipa-request requestID='S3'><show-message-dialog><title>Signature</title>" + Prompt + "<buttons><button><label>Yes</label><code>YES</code></button><button><label>No</label><code>NO</code></button></buttons><icon>Question</icon><beep><initial-wait>1</initial-wait><count>3</count><interval>0.5</interval></beep><timeout>60</timeout></show-message-dialog></pipa-request>",
			"<pipa-request requestID='S4'><card-swipe-dialog><title>Card</title>" + Prompt + "<allow-man-PAN>True</allow-man-PAN><timeout>30</timeout></card-swipe-dialog></pipa-request>",
			"<pipa-request requestID='S5'><input-dialog><title>Manual</title>" + Prompt + "<fields><field><label>Amount</label><type>Numeric</type><minsize>1</minsize><maxsize>6</maxsize><default>100</default></field><field><label>Expiry</label><type>Date</type><minsize>8</minsize><maxsize>8</maxsize><default>20271231</default></field></fields><timeout>60</timeout></input-dialog></pipa-request>",
			"<pipa-request requestID='S6'><list-dialog><title>Account</title>" + Prompt + "<items><item>Cheque</item><item>Savings</item></items><default-item>1</default-item><timeout>30</timeout></list-dialog></pipa-request>",
			"<pipa-request requestID='S7'><table-dialog><title>Balance</title>" + Prompt + "<columns><column><text>Account</text><align>left</align></column><column><text>Balance</text><align>right</align></column></columns><rows><cell><text>Cheque</text><align>left</align><style>Normal</style></cell><cell><text>$50.00</text><align>right</align><style>Positive</style></cell></rows><timeout>30</timeout></table-dialog></pipa-request>",
			"<pipa-response requestID='S5'><dialog-result><result>#OK</result><fields><field>100</field><field>20271231</field></fields></dialog-result></pipa-response>",
		};

		/// <summary>
		/// Serializes with the header, reads the body length back from the first HeaderSize bytes,
		/// and parses only the body that follows.
		/// </summary>
		static VTSLinkMessage RoundTrip(VTSLinkMessage message)
		{
			ByteArray bytes = message.ToBytes();
			int length = VTSLinkHeader.MessageLength(bytes.SubArray(0, VTSLinkHeader.HeaderSize));
			// The header's length must match the bytes actually written after it, so a wrong count
			// fails here before any parsing.
			Assert.Equal(bytes.Count - VTSLinkHeader.HeaderSize, length);
			return VTSLinkMessage.FromBytes(bytes.SubArray(VTSLinkHeader.HeaderSize, length));
		}

		[Fact]
		public void EveryMessageTypeSurvivesTheWire()
		{
			foreach (string xml in Messages)
			{
				VTSLinkMessage message = VTSLinkMessage.CreateMessage(xml);
				VTSLinkMessage copy = RoundTrip(message);
				Assert.IsType(message.GetType(), copy);
				Assert.Equal(message.RequestID, copy.RequestID);
				// Both sides are rendered by the serializer, so this checks that it gives stable
				// output, not that the output matches the sample string.
				Assert.Equal(message.ToXml(), copy.ToXml());
				// The cast gives null for every message that is not a dialog request, so only
				// dialogs reach the POS dialog checks.
				VTSLinkDialogRequest dialog = copy as VTSLinkDialogRequest;
				if (dialog != null)
				{
					POSDialog posDialog = dialog.CreateDialog();
					// The XML entity in the prompt must be decoded by the time it reaches the POS
					// dialog.
					Assert.Equal("Choose & go", posDialog.Prompt.PromptText);
					Assert.Equal(TextAlignment.AlignLeft, posDialog.Prompt.Alignment);
					// The server's side builds the same request back from the dialog.
					Assert.Equal(posDialog, VTSLinkDialogRequest.CreateRequest(posDialog).CreateDialog());
				}
			}

			// Equal XML alone does not show that typed values were parsed, so selected fields are
			// checked directly, e.g. the beep interval text 0.5 must become a TimeSpan of half a
			// second.
			VTSLinkShowMessageDialogRequest show = (VTSLinkShowMessageDialogRequest)RoundTrip(VTSLinkMessage.CreateMessage(Messages[12]));
			Assert.Equal(3, show.Beep.NumBeeps);
			Assert.Equal(TimeSpan.FromSeconds(0.5), show.Beep.BeepInterval);
			// Index 1 is the second button, labelled No.
			Assert.Equal("NO", ((ButtonInfo)show.Buttons[1]).Code);
			VTSLinkInputDialogRequest input = (VTSLinkInputDialogRequest)RoundTrip(VTSLinkMessage.CreateMessage(Messages[14]));
			InputField expiry = (InputField)input.InputFields[1];
			Assert.Equal(InputFieldType.Date, expiry.FieldType);
			Assert.Equal("20271231", expiry.DefaultValue);
			VTSLinkTableDialogRequest table = (VTSLinkTableDialogRequest)RoundTrip(VTSLinkMessage.CreateMessage(Messages[16]));
			Assert.Equal(TextAlignment.AlignRight, ((TableHeaderInfo)table.Columns[1]).Alignment);
			Assert.Equal(TableCellStyle.Positive, ((TableCellInfo)table.Cells[1]).Style);
			VTSLinkDialogResponse result = (VTSLinkDialogResponse)RoundTrip(VTSLinkMessage.CreateMessage(Messages[17]));
			Assert.Equal("#OK", result.Result.ResultCode);
			// Field values come back as strings in document order.
			Assert.Equal(new object[] { "100", "20271231" }, result.Result.ResultData.ToArray());
			VTSLinkPrintReceiptRequest print = (VTSLinkPrintReceiptRequest)RoundTrip(VTSLinkMessage.CreateMessage(Messages[8]));
			// The lowercase "merchant" in the XML must map to the enum member.
			Assert.Equal(ReceiptType.Merchant, print.ReceiptType);
		}

		[Fact]
		public void FractionalSecondsUseAPointInAnyCulture()
		{
			// Saved so the finally block can restore it for later tests on the same thread.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German formatting uses a comma as the decimal separator, so any culture-sensitive
			// parse or format of "0.5" would break.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// The dialogs, with timeouts of n.5 seconds and the message dialog's 0.5 s beep interval.
				foreach (string xml in Messages.Skip(12).Take(5))
				{
					// Each dialog has exactly one timeout element, so e.g. 60 becomes 60.5 and 30
					// becomes 30.5.
					VTSLinkDialogRequest dialog = (VTSLinkDialogRequest)RoundTrip(VTSLinkMessage.CreateMessage(xml.Replace("</timeout>", ".5</timeout>")));
					// 60.5 % 1 gives 0.5, proving the fraction survived.
					Assert.Equal(0.5, dialog.CreateDialog().Timeout.TotalSeconds % 1);
					Assert.Contains(".5</timeout>", dialog.ToXml());
				}
				Assert.Equal(TimeSpan.FromSeconds(0.5), ((VTSLinkShowMessageDialogRequest)RoundTrip(VTSLinkMessage.CreateMessage(Messages[12]))).Beep.BeepInterval);
				// ">10<" occurs only in the ping's lifetime, so the lifetime becomes 2.5 seconds.
				Assert.Equal(TimeSpan.FromSeconds(2.5), ((VTSLinkPingRequest)RoundTrip(VTSLinkMessage.CreateMessage(Messages[4].Replace(">10<", ">2.5<")))).Lifetime);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void OkResponseLeavesResultTextOut()
		{
			// With an OK result the text is dropped even when one is passed.
			string xml = new VTSLinkStartSessionResponse("R1", ResultCode.OK, "ignored").ToXml();
			Assert.DoesNotContain("result-text", xml);
			Assert.Contains("<result-text>why</result-text>", new VTSLinkStartSessionResponse("R1", ResultCode.FAILED, "why").ToXml());
		}

		[Fact]
		public void MalformedHeaderIsRefused()
		{
			// In order: missing final terminator, wrong tag, mixed terminators, version 12, a
			// non-digit in the length, and spaces instead of terminators.
			string[] headers = { "PIPA21\r00000010", "PIPX21\r00000010\r", "PIPA21\r00000010\n", "PIPA12\r00000010\r", "PIPA21\r0000001x\r", "PIPA21 00000010 " };
			foreach (string header in headers)
				Assert.Throws<ApplicationException>(() => VTSLinkHeader.MessageLength(new ByteArray(Encoding.ASCII.GetBytes(header))));
			// Newline terminators with version 13 are accepted, giving the eight-digit length as
			// 10.
			Assert.Equal(10, VTSLinkHeader.MessageLength(new ByteArray(Encoding.ASCII.GetBytes("PIPA13\n00000010\n"))));
		}

		[Fact]
		public void MalformedBodyIsRefused()
		{
			// In order: no request ID, unknown element, unknown result code, unknown alignment,
			// receipt without its child elements, and text that is not XML.
			string[] bodies =
			{
				"<pipa-request><ping/></pipa-request>",
				"<pipa-request requestID='1'><unknown/></pipa-request>",
				"<pipa-response requestID='1'><start-session><result-code>SUCCESS</result-code></start-session></pipa-response>",
				"<pipa-request requestID='1'><list-dialog><title>T</title>" + Prompt.Replace("left", "middle") + "<items><item>A</item></items><timeout>5</timeout></list-dialog></pipa-request>",
				"<pipa-request requestID='1'><print-receipt/></pipa-request>",
				"not xml",
			};
			// Bodies are passed without a header, as RoundTrip does after stripping it.
			foreach (string body in bodies)
				Assert.Throws<InvalidVTSLinkMessageException>(() => VTSLinkMessage.FromBytes(new ByteArray(Encoding.ASCII.GetBytes(body))));
		}
	}
}
