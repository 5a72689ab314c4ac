/*
 * Prints text on a Windows printer through a PrintDocument and uses WMI to wait on both the
 * printer and the spooled job. Print queues the text followed by a null page marker. It then waits
 * up to 10 seconds for an Idle or Printing status, names the job with a new GUID and starts it.
 * PrintPage pulls lines through GetNextLine until the queue is empty. Print then polls the spooler
 * until no job of that name remains or the configured timeout passes, and deletes the job if it is
 * still listed. items_ and reader_ carry the text between Print and the page callbacks, and both
 * are cleared when a print fails.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Management;
using System.Threading;
using System.Xml;

using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
	/// <summary>
	/// Handles printing to windows printers.
	/// </summary>
	public class WindowsPrinter : IPrinter, IDisposable
	{
		#region Private Members

		/// <summary>
		/// Shared by all instances, including the static helpers.
		/// </summary>
		private static readonly Logger      log_               = new Logger();

		/// <summary>
		/// A value above 0 replaces the measured line height in PrintPage; 0 keeps the measured
		/// height. Only the config constructor sets this field.
		/// </summary>
		private readonly float              lineHeight_;
		private readonly float              leftMargin_        = 25.0f;
		private readonly float              topMargin_         = 25.0f;
		/// <summary>
		/// Seconds that Print waits for the spooled job to leave the queue.
		/// </summary>
		private readonly int                printTimeout_      = 20;

		private readonly PrintDocument      document_          = new PrintDocument();
		private readonly Font               font_              = new Font("Lucida Console", 8 );
		private readonly StringFormat       format_            = new StringFormat();
		/// <summary>
		/// Queue of text strings, each followed by a null entry, consumed from the front by
		/// GetNextLine.
		/// </summary>
		private readonly ArrayList          items_             = new ArrayList();

		/// <summary>
		/// Reader over the string at the head of items_; it persists between PrintPage calls, so a
		/// long text carries on onto the next page.
		/// </summary>
		private StringReader                reader_;

		#endregion Private Members

		/// <summary>
		/// Initialises the printer
		/// </summary>
		public WindowsPrinter( WindowsPrinterConfig config )
		{
			// Only a null config throws; a named printer that is not installed falls back to the
			// default printer with a warning.
			if ( config == null )
			{
				throw new ArgumentException( "Windows printer configuration settings were not supplied." );
			}

			log_.LogDebug("Instantiating WindowsPrinter()...");

			// Initialise the print document...
			document_.PrintPage  += new PrintPageEventHandler(PrintPage);
			document_.PrintController =
				new StandardPrintController();

			// Initialise the printer settings...
			if ( config.PrinterName == null || ( config.PrinterName != null && config.PrinterName.Trim().Length == 0 ) )
			{
				log_.LogDebug( "WindowsPrinter; Default windows printer will be used." );
			}
			else
			{
				if ( IsPrinterInstalled( config.PrinterName ) )
				{
					document_.PrinterSettings.PrinterName = config.PrinterName;

					log_.LogDebug( "WindowsPrinter; Windows printer '{0}' will be used.", config.PrinterName );
				}
				else
				{
					log_.LogWarning( "WindowsPrinter; Printer '{0}' is not installed. The default Windows printer will be used (if configured).", config.PrinterName );
				}
			}

			// Initialise print formatting parameters...
			topMargin_ = config.MarginTop;
			leftMargin_ = config.MarginLeft;
			lineHeight_ = config.LineHeight;
			printTimeout_ = config.PrintTimeout;
			// Any timeout under 5 seconds, including 0 and negative values, becomes 20.
			if ( printTimeout_ < 5 )
			{
				log_.LogWarning( "Invalid print timeout of {0} seconds.", printTimeout_ );
				printTimeout_ = 20;
			}

			log_.LogDebug( "WindowsPrinter; Margins: Top={0} Left={1} LineHeight:{2}; Print Timeout: {3} seconds", 
				topMargin_, leftMargin_, lineHeight_, printTimeout_ );
		}

        /// <summary>
        /// Reads settings from a &lt;config&gt; child, where each element is optional and a missing
        /// or bad one keeps the field's default. This constructor reads no line height, so
        /// lineHeight_ stays 0. With null settings nothing is set up, and not even the PrintPage
        /// handler is attached.
        /// </summary>
        public WindowsPrinter(XmlNode settings)
        {
            if (settings != null)
            {
                // Initialise the print document...
                document_.PrintPage  += new PrintPageEventHandler(PrintPage);
                document_.PrintController =
                    new StandardPrintController();

                log_.LogDebug("Instantiating WindowsPrinter({0})...", settings.InnerXml);

                XmlNode config = settings.SelectSingleNode("config");
                if (config != null)
                {
                    // Printer...
                    XmlNode printerName = config.SelectSingleNode("printer-name");
                    if (printerName != null)
                    {
                        // Any exception from the installed-printer check or from the assignment
                        // leaves the default printer in place.
                        try
                        {
                            if (IsPrinterInstalled(printerName.InnerXml))
                            {
                                document_.PrinterSettings.PrinterName = printerName.InnerXml;

                                log_.LogDebug("The printer in use will be '{0}'", printerName.InnerXml);
                            }
                            else
                            {
                                log_.LogWarning("The specified printer is not installed - {0}. The default Windows printer will be used (if configured).", printerName.InnerXml);
                            }
                        }
                        catch (Exception x)
                        {
                            log_.LogWarning(
                                "Exception parsing <printer-name> '{0}'. Exception - {1}. The default Windows printer will be used (if configured).",
                                printerName.InnerXml,
                                x);
                        }
                    }
                    else
                    {
                        log_.LogDebug("<printer-name> not specified; will use the default Windows printer.");
                    }

                    // Font...
                    XmlNode fontNode = config.SelectSingleNode("font");
                    if (fontNode != null)
                    {
                        try
                        {
                            float fontSize = 8.0f;

                            if (fontNode.Attributes["size"] != null)
                            {
                                // The size is parsed with the invariant culture, so "9.5" means
                                // nine and a half on any system; without the attribute the size is
                                // 8 and the family comes from the element text.
                                fontSize = System.Single.Parse(fontNode.Attributes["size"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            font_ = new Font(fontNode.InnerText, fontSize);

                            log_.LogDebug(
                                "Will use font: '{0}' {1}",
                                font_.Name,
                                font_.Size);
                        }
                        catch (Exception x)
                        {
                            log_.LogWarning("Exception parsing <font...> '{0}'. Exception - {1}.",
                                fontNode.OuterXml,
                                x);
                        }
                    }
                    else
                    {
                        log_.LogDebug(
                            "<font> not specified; will use the default: '{0}' {1}",
                            font_.Name,
                            font_.Size);
                    }

                    // Margin (top)...
                    XmlNode marginTop = config.SelectSingleNode("margin-top");
                    if (marginTop != null)
                    {
                        try
                        {
                            // Parsed with the invariant culture; any failure resets the margin to
                            // 25.
                            topMargin_ = float.Parse(marginTop.InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                            log_.LogDebug("Will use top margin of {0}", topMargin_);
                        }
                        catch (Exception x)
                        {
                            topMargin_ = 25.0f;

                            log_.LogWarning(
                                "Invalid top margin setting of '{0}'. Will use default of {1}. Exception - {2}",
                                marginTop.InnerXml,
                                topMargin_,
                                x);
                        }
                    }
                    else
                    {
                        log_.LogDebug("<margin-top> not specified. Will use default of {0}", topMargin_);
                    }

                    // Margin (left)...
                    XmlNode marginLeft = config.SelectSingleNode("margin-left");
                    if (marginLeft != null)
                    {
                        try
                        {
                            leftMargin_ = float.Parse(marginLeft.InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                            log_.LogDebug("Will use left margin of {0}", leftMargin_);
                        }
                        catch (Exception x)
                        {
                            leftMargin_ = 25.0f;

                            log_.LogWarning(
                                "Invalid left margin setting of '{0}'. Will use default of {1}. Exception - {2}",
                                marginLeft.InnerXml,
                                leftMargin_,
                                x);
                        }
                    }
                    else
                    {
                        log_.LogDebug("<margin-left> not specified. Will use default of {0}", leftMargin_);
                    }

                    // Print timeout...
                    XmlNode printTimeout = config.SelectSingleNode( "print-timeout" );
                    if ( printTimeout != null )
                    {
                        try
                        {
                            // Unlike the margins, this uses the current culture. A parsed value
                            // under 5 becomes 20, but an unparsable value becomes 60.
                            printTimeout_ = Int32.Parse( printTimeout.InnerText );
                            if ( printTimeout_ < 5 )
                            {
                                log_.LogWarning( "Invalid print timeout of {0} seconds.", printTimeout_ );
                                printTimeout_ = 20;
                            }

                            log_.LogDebug( "Will use print timeout of {0} seconds", printTimeout_ );
                        }
                        catch ( Exception x )
                        {
                            printTimeout_ = 60;

                            log_.LogWarning(
                                "Invalid print timeout of '{0}' seconds. Will use default of {1} seconds. Exception - {2}",
                                printTimeout.InnerXml,
                                printTimeout_,
                                x );
                        }
                    }
                }
                else
                {
                    log_.LogWarning("The <config> node for the printer was not specified. Default values will be used.");
                }
            }
            else
            {
                log_.LogSevere("The configuration for the printer is missing (settings is null). The printer will be unavailable.");
            }
        }

		#region IPrinter Members

        /// <summary>
        /// The printer name in use, the user will be informed of this
        /// </summary>
        public string PrinterName
		{
			get
			{
				// Without a configured name this is the PrinterSettings default, which is the
				// system's default printer.
				return document_.PrinterSettings.PrinterName;
			}
		}

        /// <summary>
        /// Acquires the printer
        /// </summary>
        /// <returns>True if acquired, False otherwise</returns>
        /// <remarks>Only one printer is used by the POS application, therefore at instantiation time this call should be successful.</remarks>
        public bool Acquire()
        {
            return true;   
        }

        /// <summary>
        /// Releases any resource required using the printer
        /// </summary>
        public void Release()
        {
            // No resources to release...
        }

        /// <summary>
        /// Print the outstanding text
        /// </summary>
        /// <param name="text">The text to print - CR/LF characters are interpreted as forceing a new line</param>
        /// <returns>True if the message was printed, False otherwise</returns>
        public bool Print(string text)
		{
			// An empty string is still queued and prints only the blank lines that end every job.
			if ( text == null )
			{
				throw new ArgumentNullException( "text", "Text to print cannot be a null reference." );
			}

			// Queue the text to print...
			items_.Add(text);	// Text to print...
			// The null marker makes GetNextLine return one more blank line after the text before
			// the queue empties.
			items_.Add(null);	// One page...

            bool printStatus;

            try 
            {
                // Wait until the printer is in a suitable state to print...
                TimeSpan sleepPeriod = TimeSpan.FromMilliseconds( 50.0 );
                PrinterStatus printerStatus = PrinterStatus.Unknown;
                TimeSpan statusPeriod = TimeSpan.FromSeconds( 10.0 );    // Try to wait for a printer to get in a Print state max 10 seconds...
                DateTime endStatusCheck = DateTime.Now.Add( statusPeriod );
			    // Checks every 50 ms for up to 10 seconds; the Undefined status from a failed WMI
			    // query keeps it waiting until the time runs out.
			    while ( printerStatus != PrinterStatus.Idle && printerStatus != PrinterStatus.Printing 
				    && DateTime.Now < endStatusCheck )
			    {
				    printerStatus = GetPrinterStatus();
				    Thread.Sleep( sleepPeriod );			
			    }

                if ( printerStatus == PrinterStatus.Idle || printerStatus == PrinterStatus.Printing )
                {
                    // Print the text and wait for the document to be printed...
                    document_.DocumentName = string.Format( "PIP-N :: {0}", Guid.NewGuid() );	// Spool the print job, so that it can be confirmed...
                    // This raises PrintPage for each page before it returns, so the loop below
                    // watches the spooler, not the drawing.
                    document_.Print();

                    // Wait for the document to be printed...
                    printStatus = false;
                    statusPeriod = TimeSpan.FromSeconds( printTimeout_ );    // Try to wait for a long max for the printer to print...
                    endStatusCheck = DateTime.Now.Add( statusPeriod );
                    // A job that is gone from the queue counts as printed; with the default of 20
                    // seconds, the loop runs at most about 400 polls of 50 ms each.
                    while ( !printStatus && DateTime.Now < endStatusCheck )
                    {
                        printStatus = HasDocumentPrinted( document_.DocumentName );
                        Thread.Sleep( sleepPeriod );			
                    }

                    // Cancel printing only if printed unsuccessfully...
                    if ( !printStatus )
                    {
                        CancelDocumentPrint( document_.DocumentName );
                    }
                }
                else
                {
                    log_.LogWarning( "\"{0}\" cannot print - status: {1}", PrinterName, printerStatus );
                    printStatus = false;
                }
            }
            catch ( Exception x )
            {
                printStatus = false;

                log_.LogError( 
                    string.Format( 
                        "\"{0}\" printing failed - {1}", 
                        PrinterName, 
                        Galsabex.Payments.VTS.R100.Common.Logging.LogMsg.Create( x ) ) );
            }

            // A failed print leaves nothing of its text queued for the next one...
            if ( !printStatus )
            {
                items_.Clear();
                // reader_ is reset as well, because GetNextLine reads from an existing reader
                // before it looks at the queue.
                reader_ = null;
            }

            return printStatus;
        }

        /// <summary>
        /// Cuts paper
        /// </summary>
        public void CutPaper()
        {
            // Do nothing...
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Ensures that any resource required is shut down properly
        /// </summary>
        public void Dispose()
        {
            document_.Dispose();
            font_.Dispose();
            format_.Dispose();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified printer name is installed
        /// </summary>
        /// <param name="printerName">The printer name</param>
        /// <returns>True if the printer name is installed.</returns>
        public static bool IsPrinterInstalled( string printerName )
        {
            // Log the installed printers...
            log_.LogDebug( "Installed printers reported by the system:" );
            // The match is exact and case-sensitive, and logging stops at the matching printer, so
            // printers after it are not listed.
            bool isInstalled = false;
            foreach ( string printer in PrinterSettings.InstalledPrinters )
            {
                log_.LogDebug( "  {0}", printer );
                if ( printerName == printer )
                {
                    isInstalled = true;
                    break;
                }
            }
            
            return isInstalled;
        }
        #endregion

		#region Private Methods

        #region Printer job support

        /// <summary>
        /// Reads the Win32_Printer PrinterStatus of the printer in use through a WMI object path.
        /// Backslashes and single quotes in the name are escaped so that the path stays
        /// well-formed, and a null name queries an empty DeviceId. Any failure returns Undefined,
        /// which Print treats as not ready.
        /// </summary>
        private PrinterStatus GetPrinterStatus()
        {
            PrinterStatus status;

            try
            {
                string escapedName = ( PrinterName ?? string.Empty ).Replace( "\\", "\\\\" ).Replace( "'", "\\'" );
                string query = "win32_printer.DeviceId='" + escapedName + "'";
                using ( ManagementObject printer = new ManagementObject(query) )
                {
                    printer.Get();

                    status = (PrinterStatus)( Convert.ToInt32( printer.Properties[ "PrinterStatus" ].Value ) );
                }
            }
            catch ( Exception x )
            {
                status = PrinterStatus.Undefined;

                log_.LogError( 
                    "Cannot get printer status for \"{0}\" - {1}", 
                    PrinterName, 
                    Galsabex.Payments.VTS.R100.Common.Logging.LogMsg.Create( x ) );
            }

            return status;
        }

        /// <summary>
        /// Returns true when no job on any printer has this document name, comparing trimmed names
        /// without regard to case. A failed query returns false, so Print keeps waiting and, once
        /// the timeout passes, tries to cancel the job.
        /// </summary>
        private static bool HasDocumentPrinted( string documentName )
        {
            if ( string.IsNullOrEmpty( documentName ) )
            {
                throw new ArgumentException( "Document name is missing.", "documentName" );
            }

            // Starts true so that an empty job list counts as printed.
            bool hasPrinted = true;

            try
            {
                using ( ManagementObjectSearcher printJobs = new ManagementObjectSearcher( "SELECT * FROM Win32_PrintJob" ) )
                using ( ManagementObjectCollection jobs = printJobs.Get() )
                {
                    if ( jobs.Count > 0 )
                    {
                        foreach ( ManagementObject mo in jobs )
                        {
                            string printJobDocumentName = mo.Properties[ "Document" ].Value as string;
                            if ( printJobDocumentName != null 
                                && string.Compare( printJobDocumentName.Trim(), documentName.Trim(), true ) == 0 )
                            {
                                hasPrinted = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch ( Exception x )
            {
                hasPrinted = false;

                log_.LogError( 
                    "Cannot get print job status for \"{0}\" - {1}", 
                    documentName, 
                    Galsabex.Payments.VTS.R100.Common.Logging.LogMsg.Create( x ) );
            }

            return hasPrinted;
        }

        /// <summary>
        /// Deletes only the first job whose name matches. Errors are logged and not thrown, so
        /// Print still returns false in the normal way.
        /// </summary>
        private static void CancelDocumentPrint( string documentName )
        {
            if ( string.IsNullOrEmpty( documentName ) )
            {
                throw new ArgumentException( "Document name is missing.", "documentName" );
            }

            try
            {
                log_.LogWarning( "Cancelling print job for \"{0}\"...", documentName );

                using ( ManagementObjectSearcher printJobs = new ManagementObjectSearcher( "SELECT * FROM Win32_PrintJob" ) )
                using ( ManagementObjectCollection jobs = printJobs.Get() )
                {
                    if ( jobs.Count > 0 )
                    {
                        foreach ( ManagementObject mo in jobs )
                        {
                            string printJobDocumentName = mo.Properties[ "Document" ].Value as string;
                            if ( printJobDocumentName != null 
                                && string.Compare( printJobDocumentName.Trim(), documentName.Trim(), true ) == 0 )
                            {
                                mo.Delete();
                                break;
                            }
                        }
                    }
                }
            }
            catch ( Exception x )
            {
                log_.LogError( 
                    "Cannot cancel print job for \"{0}\" - {1}", 
                    documentName, 
                    Galsabex.Payments.VTS.R100.Common.Logging.LogMsg.Create( x ) );
            }
        }
        #endregion

		/// <summary>
		/// Draws queued lines from the top margin down, one line height apart, until the queue runs
		/// out or the y position passes the margin-bound height. It then asks for another page if
		/// anything is still queued. For example, a top margin of 25, a line height of 14 and a
		/// height of 1000 draw 70 lines, from y = 25 to y = 991.
		/// </summary>
		private void PrintPage( object sender, PrintPageEventArgs e ) 
		{			
			float lineLeftMargin = leftMargin_;
			float lineTopMargin = topMargin_;
			float lineHeight;

			// Get the height of the line in question...
			SizeF stringSize = e.Graphics.MeasureString( "Wj", font_ );
			// "Wj" covers both a capital's height and a descender; a measured height of 12.3 gives
			// ceil 13 + 1 = 14.
			lineHeight = (float)Math.Ceiling( stringSize.Height ) + 1;
			
			// Print as many lines as can fit on the page ...
			Rectangle margins = e.MarginBounds;
			// Compared against the absolute y position, which already includes the top margin.
			float maxHeight = margins.Height;

			log_.LogDebug("PrintPage invoked: (leftMargin_={0}, topMargin_={1}, height={2}, lineHeight_={3}, maxHeight={4})",
				leftMargin_,
				topMargin_,
				lineHeight,
				lineHeight_,
				maxHeight);

			// Override the line height based on configuration...
			if (lineHeight_ > 0.0f)
			{
				lineHeight = lineHeight_;
			}

			// Send the data to the printer...
            string nextLine;
			while ((nextLine = GetNextLine()) != null)
			{
				if (nextLine.Length == 0)
				{
					nextLine = new string(' ', 4);		// Print a simple space...
				}
				
				e.Graphics.DrawString(nextLine, font_, Brushes.Black, lineLeftMargin, lineTopMargin, format_ );

				// Move the "cursor" to the next line...
				lineTopMargin += lineHeight;
			
				if ( lineTopMargin > maxHeight )
                {
                    break;
                }
            }
	  
			// Detect if there are more pages to be printed...
			e.HasMorePages = items_.Count > 0;
		}

		/// <summary>
		/// Returns the next line to draw, or null once items_ is empty. Trace for "a\nb", queued as
		/// ["a\nb", null]: "a", "b", a newline as the string is removed, another newline as the
		/// marker is removed, then null. So each printed text ends with two blank lines.
		/// </summary>
		private string GetNextLine()
		{
			string item = null;

			if ( items_.Count > 0 )
			{
				// There are items waiting to be printed...
				if ( reader_ == null )
				{
					// No reader...
					object queuedItem = items_[0];
					if ( queuedItem is string )
					{
						// Print the string...
						reader_ = new StringReader( (string)queuedItem );
						item = reader_.ReadLine();
					}
					else
					{
						// Nothing to print; the marker is spent...
						items_.RemoveAt(0);
						item = Environment.NewLine;
					}
				}
				else
				{
					// There is a reader, read it...
					item = reader_.ReadLine();
				}

				if ( item == null )
				{
					// Cannot read any further, no more lines, handle end of print event...
					reader_ = null;
					// On this path items_ still holds the string whose reader ran out, so this
					// removes that string and leaves its null marker for the next call.
					if (items_ != null && items_.Count > 0)
					{
						// Remove the spent item...
						items_.RemoveAt(0);
					}

					item = Environment.NewLine;
				}
			}

			return item;
		}

		#endregion
    }
}
