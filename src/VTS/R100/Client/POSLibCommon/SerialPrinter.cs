/*
 * Drives a receipt printer over a serial port. Settings come either from a config object or from
 * the child elements of an XML node, and the optional status-check strings are validated once all
 * settings are read. Acquire opens the port and sets the connected flag. Print and CutPaper only
 * write while that flag is set, and Release or Dispose close the port and clear it. Print polls
 * the printer's status before and after sending text; when the status strings are missing, the
 * poll is skipped and the printer counts as ready. A failure while printing or cutting releases
 * the port, so the caller must Acquire again.
 */
using System;
using System.Xml;

using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.Common.Logging;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
	public class SerialPrinter : IPrinter, System.IDisposable
	{
		#region Members

		/// <summary>
		/// Null until Acquire opens a port and null again after Release or Dispose; isConnected_ is
		/// only set while a port is held.
		/// </summary>
		private Galsabex.Payments.Core.Serial.SerialPort serialPort_ = null;
		private bool isConnected_ = false;

		private int baudRate_;
		private Galsabex.Payments.Core.Serial.ByteSize dataBits_;
		private Galsabex.Payments.Core.Serial.Parity parity_;
		private Galsabex.Payments.Core.Serial.StopBits stop_;

		private string port_;
		private bool hardwareFlowControl_;

		// For information about ESC P Commands,
		// See: ESC/POS (R) Application Programming Guide
		// ( http://search.epson.com/supportpages/eng/apg.pdf )
		//
		// For information about Tally Printers
		// (Typically, Power Series require bit masks to check printer status,
		// while MT Series, do not require masks.)
		//
		// For information on Hypercom Order Printing, see:
		//
		// Hypercom Print Commands (see page 13)
		// ( http://support.hypercom.co.uk/filelibrary/Applications/OrderPrintingInterface_v1.2.pdf )
		//
		// Hypercom Status Commands (see page 12, for Tally Power Printer Statuses; 
		// pp. 25, 28, for Tally MT Series (463/464) Printer Statuses)
		// ( http://support.hypercom.co.uk/filelibrary/Applications/OrderPrintingInterface_v1.2.pdf ) and
		// ( http://www.jacco.com/html/Reference/O_M.pdf )
		private string cutText_;
		/// <summary>
		/// Kept as text and turned into bytes on each status poll. Each response byte ANDed with
		/// its mask byte must equal the matching value byte, e.g. response 0x16, mask 0x60, value
		/// 0x00 gives 0x16 &amp; 0x60 = 0x00, a match.
		/// </summary>
		private string statusCommand_;
		private string statusCommandResponseMasks_;
		private string statusCommandResponseValues_;

		/// <summary>
		/// Shared by every instance, so messages from all printers go to the same logger.
		/// </summary>
		private static readonly SimpleLogger logger_ = new SimpleLogger("SerialPrinter");

		#endregion

		#region Constructors

		/// <summary>
		/// Copies every setting as given, with no per-field checks; only the three status strings
		/// are validated, and a null config throws ArgumentException.
		/// </summary>
		public SerialPrinter(SerialPrinterConfig config)
		{
            if (config == null)
            {
                throw new ArgumentException("Serial printer configuration parameters were not supplied.", "config");
            }

            port_ = config.ComPort;
            baudRate_ = config.BaudRate;
            parity_ = config.Parity;
            stop_ = config.StopBits;
            dataBits_ = config.ByteSize;
            hardwareFlowControl_ = config.HardwareFlowControl;
            cutText_ = config.CutCommand;
            statusCommand_ = config.StatusCommand;
            statusCommandResponseMasks_ = config.StatusCommandResponseMasks;
            statusCommandResponseValues_ = config.StatusCommandResponseValues;
            ValidatePrinterStatusCommandParameters();
		}

        /// <summary>
        /// Each parser overwrites one field and throws on a missing or invalid required setting;
        /// hardware flow control and the three status strings are optional. Any exception is logged
        /// and rethrown unchanged, so callers see the parser's own exception type.
        /// </summary>
        public SerialPrinter(XmlNode rootNode)
        {
            if (rootNode != null)
            {
                try
                {
                    ParseBaudRate(rootNode);
                    ParseDataBits(rootNode);
                    ParseParity(rootNode);
                    ParseStopBits(rootNode);
                    ParseCutCmd(rootNode);
                    ParsePort(rootNode);
                    ParseHardwareFlowControl(rootNode);
                    ParseStatusCmd(rootNode);
                    ParseStatusResponseMasks(rootNode);
                    ParseStatusResponseValues(rootNode);
                    // Must run after all three status strings are read, because it judges them
                    // together.
                    ValidatePrinterStatusCommandParameters();
                }
                catch
                {
                    logger_.LogError("Error reading serial printer configuration.");
                    throw;
                }
            }
            else
            {
                throw new ArgumentNullException("rootNode");
            }
        }


		/// <summary>
		/// Returns true at once when the status check is disabled. Otherwise it is true only if the
		/// port is connected, reachable, takes the whole command, returns a full-length reply and
		/// every masked byte matches; any exception gives false.
		/// </summary>
		private bool IsPrinterReady()
		{
			bool printerReady = false;

			if (PrinterStatusCommandDisabled)
			{
				return true;
			}

			if (isConnected_)
			{
				try
				{
					ByteArray statusCommand = ByteArray.Parse(this.statusCommand_);
					ByteArray statusCommandResponseMasks = ByteArray.Parse(this.statusCommandResponseMasks_);
					ByteArray statusCommandResponseValues = ByteArray.Parse(this.statusCommandResponseValues_);

					// Without hardware flow control a high DSR line is taken as the printer being
					// online; with it, DSR is not consulted.
					if (hardwareFlowControl_ ||
						(!hardwareFlowControl_ && serialPort_.DSR))
					{
						//Check that the printer is online and ready to receive data
						//Transmit status request.
						int writeSize = this.serialPort_.Write(statusCommand);

						// A short write means the command did not fully go out, so the status is
						// unknown and the result stays false.
						if (writeSize == statusCommand.Count)
						{
							//a response should have the same number of bytes as the masks
							ByteArray statusCheckBytes = this.serialPort_.Read(statusCommandResponseMasks.Count);

							// Read waits up to the ReadTimeout the caller set; a null or short
							// reply, such as after a timeout, leaves the result false.
							if (statusCheckBytes != null && statusCheckBytes.Count == statusCommandResponseMasks.Count)
							{
								// Starts true and is ANDed byte by byte, so one mismatch decides
								// the result: with mask 0x60 and value 0x00, a response 0x76 gives
								// 0x60 and the printer is not ready.
								printerReady = true; //if we exit the loop without setting the value to false printer is ready

								//apply mask to response byte(s)
								for (int i = 0; i < statusCheckBytes.Count; i++)
								{
									//apply mask
									byte responseByteMasked = (byte)(statusCheckBytes.Bytes[i] & statusCommandResponseMasks.Bytes[i]);

									//compare to the required mask response.
									printerReady = printerReady && (responseByteMasked == statusCommandResponseValues.Bytes[i]);
								}
							}
							else
							{
								//No data or insufficent data
								logger_.LogError("Cannot determine printer device status - status command response not received.");
							}
						}
						else
						{
							logger_.LogError("Cannot determine printer device status - status command cannot be sent.");
						}
					}
					else
					{
						logger_.LogError("Printer device is offline - DSR is LOW.");
					}
				}
				catch (Exception e)
				{
					printerReady = false;
					logger_.LogError("Cannot determine printer device status - {0}", LogMsg.Create(e));
				}
			}
			else
			{
				logger_.LogError("Cannot determine printer device status - serial port not connected.");
			}

			return printerReady;
		}

        /// <summary>
        /// The value must be a positive integer. Non-numeric text, zero and negatives all end in
        /// the same ArgumentException, because the inner throw is caught and rethrown with the same
        /// message. A missing element throws ApplicationException after a warning.
        /// </summary>
        private void ParseBaudRate(XmlNode node)
        {
            // :NOTE: Diamond default to 9600; Verifone to 19200
            baudRate_ = 9600;
            if (node["baud"] != null)
            {
                try
                {
                    baudRate_ = int.Parse(node["baud"].InnerText);
                    if (baudRate_ <= 0)
                    {
                        string msg = string.Format("Serial printer setting '{0}' is not valid", "baud");
                        logger_.LogError(msg);
                        throw new ArgumentException(msg);
                    }
                }
                catch
                {
                    string msg = string.Format("Serial printer setting '{0}' is not valid", "baud");
                    logger_.LogError(msg);
                    throw new ArgumentException(msg);
                }
            }
            else
            {
                string msg = string.Format("Serial printer setting '{0}' is missing", "baud");
                logger_.LogWarning(msg);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Tries the enum's own names first; text the enum parse rejects is read as a number 5 to
        /// 8, e.g. "7" becomes SevenBit. Any other number or non-numeric text throws, and so does a
        /// missing element.
        /// </summary>
        private void ParseDataBits(XmlNode node)
        {
            dataBits_ = Galsabex.Payments.Core.Serial.ByteSize.EightBit;
            if (node["databits"] != null)
            {
                try
                {
                    dataBits_ = (Galsabex.Payments.Core.Serial.ByteSize)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof (Galsabex.Payments.Core.Serial.ByteSize), node["databits"].InnerText);
                }
                catch
                {
                    try
                    {
                        switch (int.Parse(node["databits"].InnerText))
                        {
                            case 5: dataBits_ = Galsabex.Payments.Core.Serial.ByteSize.FiveBit; break;
                            case 6: dataBits_ = Galsabex.Payments.Core.Serial.ByteSize.SixBit; break;
                            case 7: dataBits_ = Galsabex.Payments.Core.Serial.ByteSize.SevenBit; break;
                            case 8: dataBits_ = Galsabex.Payments.Core.Serial.ByteSize.EightBit; break;
                            default: throw new ArgumentException(string.Format("Serial printer setting '{0}' is invalid", "databits"));
                        }
                    }
                    catch
                    {
                        throw new ArgumentException(string.Format("Serial printer setting '{0}' is invalid", "databits"));
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Serial printer setting '{0}' is missing using default of {1}", "databits", dataBits_));
            }
        }

        /// <summary>
        /// Tries the enum's names first, then a one-letter code compared in lower case, so "E"
        /// becomes "e" and maps to Even. Unknown text or a missing element throws.
        /// </summary>
        private void ParseParity(XmlNode node)
        {
            // :NOTE: Diamond default to none; Verifone and alphadex default to Mark
            parity_ = Galsabex.Payments.Core.Serial.Parity.No;
            if (node["parity"] != null)
            {
                try
                {
                    parity_ = (Galsabex.Payments.Core.Serial.Parity)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof (Galsabex.Payments.Core.Serial.Parity), node["parity"].InnerText);
                }
                catch
                {
                    switch (node["parity"].InnerText.ToLower())
                    {
                        case "n": parity_ = Galsabex.Payments.Core.Serial.Parity.No; break;
                        case "o": parity_ = Galsabex.Payments.Core.Serial.Parity.Odd; break;
                        case "e": parity_ = Galsabex.Payments.Core.Serial.Parity.Even; break;
                        case "m": parity_ = Galsabex.Payments.Core.Serial.Parity.Mark; break;
                        case "s": parity_ = Galsabex.Payments.Core.Serial.Parity.Space; break;
                        default: throw new ArgumentException(string.Format("Serial printer setting '{0}' is invalid", "parity"));
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Serial printer setting '{0}' is missing using default of {1}", "parity", parity_));
            }
        }

        /// <summary>
        /// Tries the enum's names first, then the exact strings "1", "1.5" or "2", which are not
        /// trimmed. So "1.5" maps to OnePointFive, while " 2" throws. A missing element also
        /// throws.
        /// </summary>
        private void ParseStopBits(XmlNode node)
        {
            // :NOTE: Diamond default to one; verifone and alphadex default to two
            stop_ = Galsabex.Payments.Core.Serial.StopBits.One;
            if (node["stopbit"] != null)
            {
                try
                {
                    stop_ = (Galsabex.Payments.Core.Serial.StopBits)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof (Galsabex.Payments.Core.Serial.StopBits), node["stopbit"].InnerText);
                }
                catch
                {
                    switch (node["stopbit"].InnerText)
                    {
                        case "1": stop_ = Galsabex.Payments.Core.Serial.StopBits.One; break;
                        case "1.5": stop_ = Galsabex.Payments.Core.Serial.StopBits.OnePointFive; break;
                        case "2": stop_ = Galsabex.Payments.Core.Serial.StopBits.Two; break;
                        default: throw new ArgumentException(string.Format("Serial printer setting '{0}' is invalid", "stopbit"));
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Serial printer setting '{0}' is missing using default of {1}", "stopbit", stop_));
            }
        }

        /// <summary>
        /// Optional; missing elements and any text bool.TryParse rejects, such as "yes", both give
        /// false.
        /// </summary>
        private void ParseHardwareFlowControl(XmlNode node)
        {
            if (node["hardwareflowcontrol"] != null)
            {
                bool result;
                hardwareFlowControl_ = bool.TryParse(node["hardwareflowcontrol"].InnerText, out result)
                    ? result 
                    : false;
            }
            else
            {
                // Default to false for backawards compatibility
                hardwareFlowControl_ = false;
            }
        }

        /// <summary>
        /// Stored raw; it only becomes bytes when CutPaper writes it.
        /// </summary>
        private void ParseCutCmd(XmlNode node)
        {
            if (node["pc"] != null)
            {
                cutText_ = node["pc"].InnerText;
            }
            else
            {
                throw new ArgumentException(string.Format("Serial printer setting '{0}' (printer cut command) is missing", "pc"));
            }
        }

        /// <summary>
        /// The text is trimmed before the check, so a port given as only whitespace is rejected as
        /// invalid.
        /// </summary>
        private void ParsePort(XmlNode node)
        {
            if (node["port"] != null)
            {
                port_ = node["port"].InnerText.Trim();
                if (port_.Length == 0)
                {
                    throw new ArgumentException(string.Format("Serial printer setting '{0}' is invalid", "port"));
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Serial printer setting '{0}' is missing", "port"));
            }
        }

        /// <summary>
        /// Leaves the field untouched when the element is absent, which, with the two parsers
        /// below, lets validation disable the status check.
        /// </summary>
        private void ParseStatusCmd(XmlNode node)
        {
            if (node["psc"] != null)
            {
                statusCommand_ = node["psc"].InnerText;
            }
        }

        private void ParseStatusResponseMasks(XmlNode node)
        {
            if (node["pscm"] != null)
            {
                statusCommandResponseMasks_ = node["pscm"].InnerText;
            }
        }

        private void ParseStatusResponseValues(XmlNode node)
        {
            if (node["pscv"] != null)
            {
                statusCommandResponseValues_ = node["pscv"].InnerText;
            }
        }

        /// <summary>
        /// If any of the three is null or empty, all three are cleared so the check is off as a
        /// whole. Otherwise the mask and value texts must have equal length; this compares the raw
        /// strings, before parsing.
        /// </summary>
        private void ValidatePrinterStatusCommandParameters()
        {
            if (PrinterStatusCommandDisabled)
            {
                logger_.LogWarning("One or more printer status command parameters are missing - disabling printer status command.");
                statusCommand_ = null;
                statusCommandResponseMasks_ = null;
                statusCommandResponseValues_ = null;
                return;
            }

            if (statusCommandResponseMasks_.Length != statusCommandResponseValues_.Length)
            {
                throw new ArgumentException("Status command response values must match status command response masks");
            }
        }

        /// <summary>
        /// True when any of the three status strings is null or empty.
        /// </summary>
        private bool PrinterStatusCommandDisabled
        {
            get
            {
                return string.IsNullOrEmpty(statusCommand_) || 
                    string.IsNullOrEmpty(statusCommandResponseMasks_) || 
                    string.IsNullOrEmpty(statusCommandResponseValues_);
            }
        }
		#endregion

		#region IPrinter Members

		/// <summary>
		/// Does nothing and returns true when already connected. Otherwise it opens a new port and
		/// returns false after releasing it if the port reports not connected or anything throws.
		/// </summary>
		public bool Acquire()
		{
			try
			{
				if (!isConnected_)
				{
					serialPort_ = new Galsabex.Payments.Core.Serial.SerialPort(port_, baudRate_, dataBits_, parity_, stop_);

					if (serialPort_.Connected)
					{
						// The short read timeout keeps the buffer-draining read below quick; Print
						// raises the timeout before talking to the printer.
						serialPort_.ReadTimeout = TimeSpan.FromMilliseconds(20);
						serialPort_.WriteTimeout = TimeSpan.Zero;

						// If using hardware flow control, RTS/CTS will be enabled in the SerialPort.ApplySettings method.
						// Setting DTR = true here would overide that setting and disable hardware flow control.
						if (!hardwareFlowControl_)
						{
							serialPort_.DTR = true;
						}

						// Set before the drain read, so if that read throws, the catch's Release
						// clears it again. The drain takes up to 1000 waiting bytes, so old data
						// is not read as a status reply.
						isConnected_ = true;

						//Clean out read buffer
						serialPort_.Read(1000);
					}
					else
					{
						Release();
					}
				}
			}
			catch (Exception e)
			{
				logger_.LogError("Failed to acquire printer device - {0}", LogMsg.Create(e));
				Release();
			}

			return isConnected_;
		}

		/// <summary>
		/// Does nothing when no port is held, so it can be called more than once.
		/// </summary>
		public void Release()
		{
			if (serialPort_ != null)
			{
				serialPort_.Dispose();
				serialPort_ = null;
				isConnected_ = false;
			}
		}

		/// <summary>
		/// Returns false when not connected, when the printer is not ready, or after a partial
		/// write. It returns true only if the printer reports ready again after taking the data.
		/// Any exception releases the port.
		/// </summary>
		public bool Print(string text)
		{
			bool result = false;

			try
			{
				if (serialPort_ != null && isConnected_)
				{
					//Before printing check the printer is ready
					serialPort_.ReadTimeout = TimeSpan.FromSeconds(10);

					if (IsPrinterReady())
					{
						//Set the read time out value based on the total number of lines in the document
						int numLines = text.Split('\n').Length;
						// 5 seconds plus a quarter second per line: "A\nB\nC" splits into 3 pieces
						// and gives 5.75 s. A trailing newline adds one more, empty piece.
						serialPort_.ReadTimeout = TimeSpan.FromSeconds(5 + (numLines * .25));

						//Convert string to a set of byte and transmit
						ByteArray rawText = new ByteArray(System.Text.Encoding.ASCII.GetBytes(text));

						// The bytes come from ASCII encoding, which turns each non-ASCII character
						// into '?', so the count equals the text length. Anything shorter written
						// counts as a failure.
						int writeSize = serialPort_.Write(rawText);

						// The second status poll, under the longer timeout, stands in for
						// confirming that the printer has finished the job.
						if (writeSize == rawText.Count)
						{
							//Check to see if printer has completed printing the data we sent it.
							result = IsPrinterReady();
						}
						else
						{
							logger_.LogError("Could not send print data to printer device.");
						}
					}
				}
			}
			catch
			{
				// After this the connected flag is false, so every later Print or CutPaper does
				// nothing until Acquire runs again.
				Release();
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Does nothing unless connected, and the written byte count is not checked. An exception
		/// is logged and releases the port.
		/// </summary>
		public void CutPaper()
		{
			if (serialPort_ != null && isConnected_)
			{
				try
				{
					//Cut
					serialPort_.Write(ByteArray.Parse(this.cutText_));
				}
				catch (Exception e)
				{
					logger_.LogError("Could not cut the paper on printer device - {0}", LogMsg.Create(e));
					Release();
				}
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Same effect as Release: disposes the port, clears it and drops the connected flag.
		/// </summary>
		public void Dispose()
		{
			if (serialPort_ != null)
			{
				serialPort_.Dispose();
				serialPort_ = null;
				isConnected_ = false;
			}
		}

		#endregion
	}
}
