/*
 * Drives the point-of-sale dialogs end to end. Each test builds a dialog request as XML, lets
 * DialogHandler show it, finds the visible form among the application's open forms, and operates
 * it on that form's thread before checking the result code and data the dialog reports. Helpers
 * search the control tree, pick text boxes by screen position, and raise protected Control
 * handlers through reflection where no public method exists. Two tests build a single control
 * directly to check its layout or result data without any handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galsabex.Payments.VTS.R100.Client.POSLib32.DefaultHandlers;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.VTSLinkRenderer11;
using Xunit;
using ListControl = Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard.ListControl;

namespace Galsabex.Payments.Tests.Dialogs
{
	/// <summary>
	/// Dialogs as the session shows them: DialogHandler runs each on its own thread; the test finds
	/// the open form and clicks or types on the form's thread. DialogManager is static, hence one
	/// collection.
	/// </summary>
	[Collection("DialogManager")]
	public class DialogTests
	{
		/// <summary>
		/// The {0} slot takes the prompt text; Request wraps it with the fixed title T, the dialog
		/// body and the timeout.
		/// </summary>
		const string Prompt = "<prompt><text>{0}</text><summary-text></summary-text><align>left</align><type>Normal</type></prompt>";

		static string Request(string kind, string prompt, string body, string timeout = "30")
		{
			// The dialog element, named by kind, holds title, prompt, body and timeout in that
			// order inside a pipa-request with requestID S1; the timeout defaults to "30".
			return "<pipa-request requestID='S1'><" + kind + "><title>T</title>" + string.Format(Prompt, prompt) + body
				+ "<timeout>" + timeout + "</timeout></" + kind + "></pipa-request>";
		}

		/// <summary>
		/// Runs the dialog, lets the operator act on the open form, and returns what the dialog
		/// reports; with a null action the dialog is left to end by itself.
		/// </summary>
		static POSDialogResult Run(string xml, Action<BlankForm> operate, DialogHandler handler = null)
		{
			DialogHandler dialogs = handler ?? new DialogHandler();
			try
			{
				POSDialogResult result = null;
				ManualResetEvent done = new ManualResetEvent(false);
				POSDialog dialog = ((VTSLinkDialogRequest)VTSLinkMessage.CreateMessage(xml)).CreateDialog();
				dialogs.BeginExecuteDialog(dialog, r => { result = r; done.Set(); });
				BlankForm form = null;
				// The form appears asynchronously on the handler's dialog thread, so this polls up
				// to 200 times at 50 ms, about 10 s. A form counts only once it is visible and has
				// a handle, because Invoke needs the handle.
				for (int i = 0; i < 200 && form == null; i++)
				{
					Thread.Sleep(50);
					form = Application.OpenForms.OfType<BlankForm>().FirstOrDefault(f => f.Visible && f.IsHandleCreated);
				}
				Assert.NotNull(form);
				// Confirms the form found is this dialog and not some other open BlankForm.
				Assert.Contains(Find<Label>(form), l => l.Text == dialog.Prompt.PromptText);
				if (operate != null)
					form.Invoke(new MethodInvoker(() => operate(form)));
				// The result callback sets done. The 10 s limit also covers dialogs left to time
				// out when operate is null.
				Assert.True(done.WaitOne(10000));
				return result;
			}
			finally
			{
				// The handler is disposed even when the caller passed it in, so it cannot be
				// reused after Run.
				dialogs.Dispose();
			}
		}

		/// <summary>
		/// Depth-first search returning every descendant of type T, each parent before its
		/// children; root itself is never included.
		/// </summary>
		internal static List<T> Find<T>(Control root) where T : Control
		{
			List<T> found = new List<T>();
			foreach (Control child in root.Controls)
			{
				if (child is T)
					found.Add((T)child);
				found.AddRange(Find<T>(child));
			}
			return found;
		}

		static Button Button(Form form, string text)
		{
			return Find<Button>(form).Single(b => b.Text == text);
		}

		static TextBox Box(Form form, int index)
		{
			// Orders boxes top to bottom, then left to right, by screen position, so an index
			// means reading order on the form rather than order in the Controls collection.
			return Find<TextBox>(form).OrderBy(b => b.PointToScreen(System.Drawing.Point.Empty).Y).ThenBy(b => b.PointToScreen(System.Drawing.Point.Empty).X).ElementAt(index);
		}

		/// <summary>
		/// A mouse click on a control that is not a button, the second click of a double click, or
		/// a key pressed on the control ("OnKeyDown" with its KeyEventArgs).
		/// </summary>
		static void Click(Control control, string method = "OnClick", EventArgs args = null)
		{
			// Finds the non-public handler on Control by name and invokes it, raising the event as
			// a user action would; args default to EventArgs.Empty.
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args ?? EventArgs.Empty });
		}

		static void AssertResult(POSDialogResult result, string code, params string[] data)
		{
			Assert.Equal(code, result.ResultCode);
			// A null ResultData compares as an empty array, so AssertResult(result, code) checks
			// that no data came back.
			Assert.Equal(data, result.ResultData == null ? new string[0] : result.ResultData.Cast<string>().ToArray());
		}

		[Fact]
		public void MessageDialogReturnsTheClickedButtonsCode()
		{
			string buttons = "<buttons><button><label>Yes</label><code>YES</code></button><button><label>No</label><code>NO</code></button></buttons><icon>Question</icon><beep><count>1</count></beep>";
			AssertResult(Run(Request("show-message-dialog", "Signature OK?", buttons), f => Button(f, "No").PerformClick()), "NO");
		}

		[Fact]
		public void ListDialogReturnsTheChosenIndex()
		{
			string items = "<items><item>Cheque</item><item>Savings</item><item>Credit</item></items><default-item>0</default-item>";
			AssertResult(Run(Request("list-dialog", "Select account", items), f =>
			{
				Click(Find<ClickableLabel>(f).Single(l => l.Text == "Credit"));
				// Clicking the Credit label chooses index 2 (Cheque 0, Savings 1, Credit 2), which
				// OK reports as the data.
				Button(f, "OK").PerformClick();
			}), "#OK", "2");

			// 20 items page 5 rows at a time; the next page starts with the previous page's last row.
			items = "<items>" + string.Concat(Enumerable.Range(0, 20).Select(i => "<item>Item " + i + "</item>")) + "</items>";
			AssertResult(Run(Request("list-dialog", "Select item", items), f =>
			{
				// The visible arrow below the top edge pages down. With 5 rows per page and the
				// last row repeated, the second page shows items 4 to 8, so Item 6 can be clicked,
				// and its double click confirms without OK.
				Click(Find<ImageButton>(f).Single(b => b.Visible && b.Top > 0));
				ClickableLabel item = Find<ClickableLabel>(f).Single(l => l.Text == "Item 6");
				Click(item);
				Click(item, "OnDoubleClick");
			}), "#OK", "6");

			// Up and Down move from the chosen item after the arrows paged away from it: 6, Up 5, Down 6.
			AssertResult(Run(Request("list-dialog", "Select item", items), f =>
			{
				Click(Find<ImageButton>(f).Single(b => b.Visible && b.Top > 0));
				Click(Find<ClickableLabel>(f).Single(l => l.Text == "Item 6"));
				// The arrow at Top 0 pages back up, away from the chosen item. Up still moves from
				// 6 to 5, and after paging away again Down returns to 6.
				Click(Find<ImageButton>(f).Single(b => b.Visible && b.Top == 0));
				Click(Find<ListControl>(f).Single(), "OnKeyDown", new KeyEventArgs(Keys.Up));
				Click(Find<ImageButton>(f).Single(b => b.Visible && b.Top == 0));
				Click(Find<ListControl>(f).Single(), "OnKeyDown", new KeyEventArgs(Keys.Down));
				Button(f, "OK").PerformClick();
			}), "#OK", "6");

			// An empty list shows with nothing chosen.
			AssertResult(Run(Request("list-dialog", "Nothing to select", "<items></items><default-item>0</default-item>"), f => Button(f, "Cancel").PerformClick()), DialogManager.CancelCode);
		}

		[Fact]
		public void ListWithOneRowPerPageStillShowsTheDefaultItem()
		{
			POSListDialog dialog = (POSListDialog)((VTSLinkDialogRequest)VTSLinkMessage.CreateMessage(Request("list-dialog", "Select", "<items><item>A</item><item>B</item><item>C</item></items><default-item>2</default-item>"))).CreateDialog();
			ListControl list = null;
			// The control is built on a background thread joined with a 5 s limit, so a build that
			// hangs fails instead of blocking the test. With one row per page, default item 2 must
			// still be reported.
			Thread build = new Thread(() => list = new ListControl(dialog, valid => { }, 1, code => { }, FontCollection.StandardFont));
			build.IsBackground = true;
			build.Start();
			Assert.True(build.Join(5000));
			Assert.Equal("2", list.GetResultData()[0]);
		}

		[Fact]
		public void DateWithDayAndMonthSwappedKeepsEachHeadingOverItsBox()
		{
			DateTimeControl date = new DateTimeControl(new InputField("Expiry", InputFieldType.Date, 8, 8, ""), () => { }, true, FontCollection.StandardFont);
			Func<string, TextBox> under = heading =>
			{
				Label label = Find<Label>(date).Single(l => l.Text == heading);
				// Each box is found under the heading whose left edge falls inside it, so the test
				// passes only if every heading sits over its own box; the result comes out as
				// year, month, day digits whatever the box order.
				return Find<TextBox>(date).Single(b => b.Left <= label.Left && label.Left < b.Right);
			};
			under("DD").Text = "31";
			under("MM").Text = "12";
			under("YYYY").Text = "2027";
			Assert.True(date.ValidateControl());
			Assert.Equal("20271231", date.GetResultData()[0]);
		}

		[Fact]
		public void InputDialogReturnsItsFieldsAndWaitsForValidOnes()
		{
			string fields = "<fields><field><label>Amount</label><type>Numeric</type><minsize>1</minsize><maxsize>6</maxsize><default>100</default></field>"
				+ "<field><label>Expiry</label><type>Date</type><minsize>8</minsize><maxsize>8</maxsize><default>20271231</default></field>"
				+ "<field><label>PIN</label><type>Password</type><minsize>4</minsize><maxsize>4</maxsize><default></default></field></fields>";
			AssertResult(Run(Request("input-dialog", "Enter details", fields), f =>
			{
				Button ok = Button(f, "OK");
				// OK starts disabled because the PIN field needs 4 characters and has no default.
				Assert.False(ok.Enabled);
				// Box 4 is the PIN field in reading order: Amount is box 0 and the date takes
				// boxes 1 to 3 (day, month, year).
				Assert.True(Box(f, 4).UseSystemPasswordChar);
				Box(f, 4).Text = "1234";
				Assert.True(ok.Enabled);
				// "25a" is not numeric, and day 31 with month 2 is not a real date. Each keeps OK
				// disabled until corrected, and the reported date joins day 28, month 2 and the
				// default year.
				Box(f, 0).Text = "25a";
				Assert.False(ok.Enabled);
				Box(f, 0).Text = "250";
				Box(f, 1).Text = "31";
				Box(f, 2).Text = "2";
				Assert.False(ok.Enabled);
				Box(f, 1).Text = "28";
				Assert.True(ok.Enabled);
				ok.PerformClick();
			}), "#OK", "250", "20270228", "1234");
		}

		[Fact]
		public void TouchscreenKeypadTypesIntoTheFocusedField()
		{
			// Configures the static DialogManager so the form shows keypad buttons such as "7",
			// "<<" and "ABC". Finalise in finally resets it for the other tests in the collection.
			DialogManager.Initialise(1.0, true, false, HorizontalLocation.Center, VerticalLocation.Center);
			try
			{
				string fields = "<fields><field><label>Amount</label><type>Numeric</type><minsize>1</minsize><maxsize>4</maxsize><default>10</default></field></fields>";
				AssertResult(Run(Request("input-dialog", "Enter amount", fields), f =>
				{
					// Puts the caret after "10". "<<" removes the 0, then 7 and 5 give "175". ABC
					// stays disabled for a numeric field.
					Box(f, 0).Select(2, 0);
					Button(f, "<<").PerformClick();
					Button(f, "7").PerformClick();
					Button(f, "5").PerformClick();
					Assert.False(Button(f, "ABC").Enabled);
					Button(f, "OK").PerformClick();
				}), "#OK", "175");
			}
			finally
			{
				DialogManager.Finalise();
			}
		}

		[Fact]
		public void TableDialogReturnsOk()
		{
			string table = "<columns><column><text>Account</text></column><column><text>Balance</text></column></columns><rows><cell><text>Cheque</text></cell><cell><text>$50.00</text></cell></rows>";
			AssertResult(Run(Request("table-dialog", "Balances", table), f => Button(f, "OK").PerformClick()), "#OK");
		}

		[Fact]
		public void CardSwipeReturnsTheTracksOrTheKeyedCard()
		{
			string track = "%B4111111111111111^CARD/TEST^2712101?;4111111111111111=2712101?";
			AssertResult(Run(Request("card-swipe-dialog", "Swipe card", "<allow-man-PAN>False</allow-man-PAN>"), f =>
			{
				// Only the first 20 characters of the track leave OK disabled; the full text is
				// returned unchanged as the single data item.
				Box(f, 0).Text = track.Substring(0, 20);
				Assert.False(Button(f, "OK").Enabled);
				Box(f, 0).Text = track;
				Button(f, "OK").PerformClick();
			}), "#OK", track);

			AssertResult(Run(Request("card-swipe-dialog", "Swipe or key card", "<allow-man-PAN>True</allow-man-PAN>"), f =>
			{
				// Box 0 is the swipe field, and boxes 1 to 4 take the keyed card number, day,
				// month and year, reported as the number plus year-month-day digits. Any text in
				// the swipe box disables OK again, and clearing it restores the keyed path.
				Box(f, 1).Text = "4111111111111111";
				Box(f, 2).Text = "1";
				Box(f, 3).Text = "12";
				Box(f, 4).Text = "2027";
				Assert.True(Button(f, "OK").Enabled);
				Box(f, 0).Text = ";41";
				Assert.False(Button(f, "OK").Enabled);
				Box(f, 0).Text = "";
				Button(f, "OK").PerformClick();
			}), "#OK", "4111111111111111", "20271201");
		}

		[Fact]
		public void DialogEndedWithoutAChoiceReportsHow()
		{
			string items = "<items><item>A</item></items>";
			AssertResult(Run(Request("list-dialog", "Cancel me", items), f => Button(f, "Cancel").PerformClick()), DialogManager.CancelCode);
			// With no action and a 0.5 s timeout, the dialog expires on its own and reports
			// TimeoutCode.
			AssertResult(Run(Request("list-dialog", "Wait", items, "0.5"), null), DialogManager.TimeoutCode);

			DialogHandler handler = new DialogHandler();
			// OnCancelDialog is called from a pool thread, not the form's thread, and yields
			// "#ABORTED" rather than the cancel code.
			AssertResult(Run(Request("list-dialog", "Abort me", items), f => ThreadPool.QueueUserWorkItem(s => handler.OnCancelDialog()), handler), "#ABORTED");
		}

		[Fact]
		public void CancelAbortsOnlyTheRunningDialog()
		{
			DialogHandler handler = new DialogHandler();
			try
			{
				List<string> codes = new List<string>();
				CountdownEvent done = new CountdownEvent(2);
				// Both dialogs are queued on one handler before either is found; the loop below
				// then waits for each prompt in turn.
				foreach (string prompt in new[] { "First", "Queued" })
					handler.BeginExecuteDialog(((VTSLinkDialogRequest)VTSLinkMessage.CreateMessage(Request("list-dialog", prompt, "<items><item>A</item></items>"))).CreateDialog(), r => { codes.Add(r.ResultCode); done.Signal(); });
				foreach (string prompt in new[] { "First", "Queued" })
				{
					BlankForm form = null;
					// Matching on the prompt label keeps the queued dialog's form from being
					// mistaken for the first one.
					for (int i = 0; i < 200 && form == null; i++, Thread.Sleep(50))
						form = Application.OpenForms.OfType<BlankForm>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && Find<Label>(f).Any(l => l.Text == prompt));
					Assert.NotNull(form);
					// Aborting First must leave Queued to show and to end by its own Cancel
					// button. The codes therefore arrive as "#ABORTED" and then the cancel code.
					if (prompt == "First")
						handler.OnCancelDialog();
					else
						form.Invoke(new MethodInvoker(() => Button(form, "Cancel").PerformClick()));
				}
				Assert.True(done.Wait(10000));
				// codes is filled in callback order, so this also checks the dialogs finished in
				// the order they were queued.
				Assert.Equal(new[] { "#ABORTED", DialogManager.CancelCode }, codes);
			}
			finally
			{
				handler.Dispose();
			}
		}
	}
}
