using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management
{
	/// <summary>
	/// Process-wide management of the dialogs on the POS screen: scaling, logo and position of each
	/// form, the form being executed, its timeout and its beeps, and cancelling it from any thread.
	/// </summary>
	/// <remarks>
	/// A form closed by its timeout gets DialogResult.Abort; a form closed because Enabled was set
	/// to false gets DialogResult.Cancel.
	/// </remarks>
	internal static class DialogManager
	{
		#region Public Members

		/// <summary>
		/// The result code of a dialog closed by its timeout.
		/// </summary>
		public const string TimeoutCode = "#TIMEOUT";

		/// <summary>
		/// The result code of a dialog cancelled by the operator.
		/// </summary>
		public const string CancelCode = "#CANCEL";

		/// <summary>
		/// The narrowest content of a dialog, before scaling.
		/// </summary>
		public const int MinimumWidth = 300;

		/// <summary>
		/// Set up the dialogs' appearance. May be called again, with or without Finalise between.
		/// </summary>
		public static void Initialise(double scalingFactor, bool useTouchscreen, bool forceFocus, HorizontalLocation xPos, VerticalLocation yPos)
		{
			lock (lock_)
			{
				scalingFactor_ = scalingFactor;
				useTouchscreen_ = useTouchscreen;
				forceFocus_ = forceFocus;
				xPos_ = xPos;
				yPos_ = yPos;
				enabled_ = true;
			}
		}

		/// <summary>
		/// Stop any timeout and beeps and return to the default settings.
		/// </summary>
		public static void Finalise()
		{
			StopTimeout();
			StopBeep();
			Initialise(1.0, false, false, HorizontalLocation.Default, VerticalLocation.Default);
			lock (lock_)
			{
				currentForm_ = null;
			}
		}

		/// <summary>
		/// False cancels the dialog: the registered form is closed and the dialog is reported as
		/// aborted. Callable from any thread.
		/// </summary>
		public static bool Enabled
		{
			get
			{
				lock (lock_)
				{
					return enabled_;
				}
			}
			set
			{
				lock (lock_)
				{
					enabled_ = value;
				}
				if (!value)
				{
					CloseForm(DialogResult.Cancel);
				}
			}
		}

		/// <summary>
		/// Make the form the current one, which the timeout and a cancel close.
		/// </summary>
		public static void RegisterForm(Form form)
		{
			lock (lock_)
			{
				currentForm_ = form;
				pendingResult_ = DialogResult.None;
			}
		}

		public static void DeregisterForm(Form form)
		{
			lock (lock_)
			{
				if (currentForm_ == form)
					currentForm_ = null;
			}
		}

		/// <summary>
		/// Add the keypad in touchscreen mode, scale, add the logo, position, then show the form
		/// modally.
		/// </summary>
		/// <returns>The form's DialogResult; Cancel without showing it when disabled.</returns>
		public static DialogResult ExecuteForm(Form form)
		{
			if (useTouchscreen_)
				AddKeyPad(form);
			ScaleForm(form);
			AddLogo(form);
			PositionForm(form);

			if (!Enabled)
				return DialogResult.Cancel;

			EventHandler shown = new EventHandler(OnFormShown);
			EventHandler deactivate = new EventHandler(OnFormDeactivate);
			form.Shown += shown;
			if (forceFocus_)
			{
				form.TopMost = true;
				form.Deactivate += deactivate;
			}
			try
			{
				return form.ShowDialog();
			}
			finally
			{
				form.Shown -= shown;
				form.Deactivate -= deactivate;
			}
		}

		/// <summary>
		/// Scale the form, its controls and their fonts by the scaling factor. A form that scales
		/// itself by its font (AutoScaleBaseSize) is scaled here by its scaled font instead of
		/// again when it loads, so it is scaled once and its size is final before it is placed.
		/// </summary>
		public static void ScaleForm(Form form)
		{
			float factor = (float)scalingFactor_;
			if (factor != 1.0f)
				ScaleFont(form, factor);
			SizeF scale = new SizeF(factor, factor);
#pragma warning disable 618
			if (form.AutoScale)
			{
				SizeF font = Form.GetAutoScaleSize(form.Font);
				scale = new SizeF((float)Math.Round(font.Width) / form.AutoScaleBaseSize.Width, (float)Math.Round(font.Height) / form.AutoScaleBaseSize.Height);
				form.AutoScale = false;
			}
#pragma warning restore 618
			if (scale != new SizeF(1.0f, 1.0f))
				form.Scale(scale);
		}

		/// <summary>
		/// Put the dialog banner above the form's contents.
		/// </summary>
		public static void AddLogo(Form form)
		{
			Bitmap banner = Telbelio.Zenvotix.POS.WELRIREX.Properties.Resources.DialogBannerBlue;

			foreach (Control control in form.Controls)
			{
				control.Top += banner.Height;
			}

			PictureBox logo = new PictureBox();
			logo.Image = banner;
			logo.SizeMode = PictureBoxSizeMode.StretchImage;
			logo.TabStop = false;
			logo.Bounds = new Rectangle(0, 0, form.ClientSize.Width, banner.Height);
			logo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			form.ClientSize = new Size(form.ClientSize.Width, form.ClientSize.Height + banner.Height);
			form.Controls.Add(logo);
		}

		/// <summary>
		/// Place the form in the screen's working area; Default leaves that coordinate as it is.
		/// </summary>
		public static void PositionForm(Form form)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Point location = form.Location;

			switch (xPos_)
			{
				case HorizontalLocation.Left:
					location.X = area.Left;
					break;
				case HorizontalLocation.Center:
					location.X = area.Left + (area.Width - form.Width) / 2;
					break;
				case HorizontalLocation.Right:
					location.X = area.Right - form.Width;
					break;
			}

			switch (yPos_)
			{
				case VerticalLocation.Top:
					location.Y = area.Top;
					break;
				case VerticalLocation.Center:
					location.Y = area.Top + (area.Height - form.Height) / 2;
					break;
				case VerticalLocation.Bottom:
					location.Y = area.Bottom - form.Height;
					break;
			}

			form.StartPosition = FormStartPosition.Manual;
			form.Location = location;
		}

		/// <summary>
		/// Close the registered form with a timeout result once the time has passed.
		/// </summary>
		public static void StartTimeout(TimeSpan timeout)
		{
			lock (lock_)
			{
				StopTimeout();
				timeoutTimer_ = new System.Threading.Timer(new TimerCallback(OnTimeout), null, timeout, System.Threading.Timeout.InfiniteTimeSpan);
			}
		}

		public static void StopTimeout()
		{
			lock (lock_)
			{
				if (timeoutTimer_ != null)
				{
					timeoutTimer_.Dispose();
					timeoutTimer_ = null;
				}
			}
		}

		/// <summary>
		/// After the initial wait, beep NumBeeps times, BeepInterval apart.
		/// </summary>
		public static void StartBeep(BeepInfo beepInfo)
		{
			lock (lock_)
			{
				StopBeep();
				if (beepInfo.NumBeeps > 0)
				{
					beepsLeft_ = beepInfo.NumBeeps;
					beepTimer_ = new System.Threading.Timer(new TimerCallback(OnBeep), null, beepInfo.InitialWait, beepInfo.BeepInterval);
				}
			}
		}

		public static void StopBeep()
		{
			lock (lock_)
			{
				beepsLeft_ = 0;
				if (beepTimer_ != null)
				{
					beepTimer_.Dispose();
					beepTimer_ = null;
				}
			}
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Put a keypad under the contents of a form that has text entry; its keys type into the
		/// text box that last had the focus.
		/// </summary>
		private static void AddKeyPad(Form form)
		{
			TextController controller = new TextController();
			if (!controller.Watch(form))
				return;

			KeyPadControl keyPad = new KeyPadControl(controller, form, false);
			keyPad.Location = new Point((form.ClientSize.Width - keyPad.Width) / 2, form.ClientSize.Height);
			form.ClientSize = new Size(form.ClientSize.Width, keyPad.Bottom + 10);
			form.Controls.Add(keyPad);
		}

		/// <summary>
		/// Types the keypad's keys into the text box that last had the focus.
		/// </summary>
		private class TextController : ITextController
		{
			private TextBox current_;

			/// <summary>
			/// Follow the focus of every text box in the control; false when there is none.
			/// </summary>
			public bool Watch(Control control)
			{
				bool found = false;
				foreach (Control child in control.Controls)
				{
					TextBox box = child as TextBox;
					if (box != null)
					{
						if (current_ == null)
							current_ = box;
						box.GotFocus += new EventHandler(OnGotFocus);
						found = true;
					}
					found = Watch(child) || found;
				}
				return found;
			}

			/// <summary>
			/// Replaces the selection, within the box's MaxLength.
			/// </summary>
			public void AddText(string text)
			{
				int start = current_.SelectionStart;
				string remaining = current_.Text.Remove(start, current_.SelectionLength);
				if (remaining.Length + text.Length <= current_.MaxLength)
				{
					current_.Text = remaining.Insert(start, text);
					current_.SelectionStart = start + text.Length;
				}
				current_.Focus();
			}

			/// <summary>
			/// Deletes the selection, or else the character before the caret.
			/// </summary>
			public void DeleteChar()
			{
				int start = current_.SelectionStart;
				int length = current_.SelectionLength;
				if (length == 0 && start > 0)
				{
					start--;
					length = 1;
				}
				current_.Text = current_.Text.Remove(start, length);
				current_.SelectionStart = start;
				current_.Focus();
			}

			/// <summary>
			/// Not reached: the keypad is made without its ABC key, as there is no full on-screen
			/// keyboard to show.
			/// </summary>
			public void ExecuteKeyboard()
			{
			}

			private void OnGotFocus(object sender, EventArgs e)
			{
				current_ = (TextBox)sender;
			}
		}

		/// <summary>
		/// Children first: a child using its parent's font gets it scaled once, not twice.
		/// </summary>
		private static void ScaleFont(Control control, float factor)
		{
			foreach (Control child in control.Controls)
			{
				ScaleFont(child, factor);
			}
			control.Font = new Font(control.Font.FontFamily, control.Font.Size * factor, control.Font.Style);
		}

		/// <summary>
		/// Close the registered form on its own thread, or as soon as it is shown.
		/// </summary>
		private static void CloseForm(DialogResult result)
		{
			Form form;
			lock (lock_)
			{
				form = currentForm_;
				if (form == null)
					return;
				pendingResult_ = result;
			}
			try
			{
				if (form.IsHandleCreated)
					form.BeginInvoke(new MethodInvoker(delegate { form.DialogResult = result; }));
			}
			catch (Exception e)
			{
				log_.LogWarning("Could not close the dialog - {0}", e.Message);
			}
		}

		private static void OnFormShown(object sender, EventArgs e)
		{
			DialogResult pending;
			lock (lock_)
			{
				pending = pendingResult_;
				if (!enabled_)
					pending = DialogResult.Cancel;
			}
			if (pending != DialogResult.None)
				((Form)sender).DialogResult = pending;
		}

		private static void OnFormDeactivate(object sender, EventArgs e)
		{
			Form form = (Form)sender;
			form.BeginInvoke(new MethodInvoker(delegate { if (form.Visible) form.Activate(); }));
		}

		private static void OnTimeout(object state)
		{
			log_.LogDebug("Dialog timed out");
			CloseForm(DialogResult.Abort);
		}

		private static void OnBeep(object state)
		{
			lock (lock_)
			{
				if (beepsLeft_ <= 0)
					return;
				if (--beepsLeft_ == 0 && beepTimer_ != null)
				{
					beepTimer_.Dispose();
					beepTimer_ = null;
				}
			}
			try
			{
				System.Media.SystemSounds.Beep.Play();
			}
			catch (Exception e)
			{
				log_.LogDebug("Beep failed - {0}", e.Message);
			}
		}

		private static object lock_ = new object();

		private static double scalingFactor_ = 1.0;
		private static bool useTouchscreen_;
		private static bool forceFocus_;
		private static HorizontalLocation xPos_ = HorizontalLocation.Default;
		private static VerticalLocation yPos_ = VerticalLocation.Default;

		private static bool enabled_ = true;
		private static Form currentForm_;
		private static DialogResult pendingResult_ = DialogResult.None;

		private static System.Threading.Timer timeoutTimer_;
		private static System.Threading.Timer beepTimer_;
		private static int beepsLeft_;

		private static Logger log_ = new Logger();

		#endregion
	}
}
