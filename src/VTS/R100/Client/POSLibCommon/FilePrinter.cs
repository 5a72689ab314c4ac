/*
 * Acts as a printer that writes to a text file. The constructors fix the file path, Acquire opens
 * a writer on that path, and Print and CutPaper write through the writer. Release or Dispose then
 * closes it. Print returns false unless Acquire has succeeded, and any write failure closes the
 * writer.
 */
using System;
using System.Xml;
using System.IO;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.Common.Config;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
	/// <summary>
	/// Summary description for FilePrinter.
	/// </summary>
	public class FilePrinter : IPrinter, IDisposable
	{
		public FilePrinter( FilePrinterConfig config ) : this()
		{
			if( config == null )
			{
				// A null config is reported as an ArgumentException naming the parameter, not as
				// an ArgumentNullException.
				throw new ArgumentException( "File printer configuration parameters were not supplied.", "config" );
			}

			fileName_ = config.PrintToFile;
		}

		public FilePrinter( XmlNode rootNode ) : this()
		{
			if( rootNode != null )
			{
				try
				{
					// A node without a printtofile child throws; the catch logs the error and
					// rethrows the same exception.
					if( rootNode["printtofile"] != null )
					{
						fileName_ = rootNode["printtofile"].InnerText;
					}
					else
					{
						throw new ArgumentException( String.Format( "File printer setting '{0}' is missing", "printtofile" ) );
					}
				}
				catch
				{
					logger_.LogError( "Error reading file printer configuration." );
					throw;
				}
			}
			else
			{
				throw new ArgumentNullException("rootNode");
			}
		}

		public FilePrinter( string applicationName, string configFilePrefixName ) : this()
		{
			// A prefix of "pos" gives pos.print.txt, and a null prefix gives print.txt, both
			// inside the clients config folder for the application.
			fileName_ = Path.Combine( ConfigFileBase.GetClientsConfigPath( applicationName ), String.Format( "{0}{1}print.txt", configFilePrefixName, configFilePrefixName == null ? string.Empty : "." ) );
		}

		/// <summary>
		/// Every public constructor chains here. Each instance replaces the static logger_, so all
		/// instances share the most recently created one.
		/// </summary>
		private FilePrinter()
		{
			logger_ = new SimpleLogger();
		}

		#region Public Methods
		public bool Acquire()
		{
			try
			{
				string currentDirectory = Directory.GetCurrentDirectory();

				// Only the process's current directory is checked here, not the folder of
				// fileName_. If that directory is missing, false is returned with nothing opened.
				if ( Directory.Exists( currentDirectory ) )
				{
					// An existing file is appended to, so receipts accumulate across Acquire
					// calls; otherwise a new file is created.
					sw_ = File.Exists( fileName_ ) ? File.AppendText( fileName_ ) : File.CreateText( fileName_ );

					return true;
				}
			}
			catch( Exception e )
			{
				logger_.LogError( "Failed to acquire printer device - {0}", e.Message );

				// Release closes any writer that was opened before the failure.
				Release();
			}

			return false;
		}

		public void Release()
		{
			if( sw_ != null )
			{
				sw_.Close();
				sw_ = null;
			}
		}

		public bool Print( string text )
		{
			bool ok = false;

			try
			{
				// With no open writer, nothing is written and false is returned.
				if( sw_ != null )
				{
					// Convert to CR,LF mode (backspaces mess up notepad).
					text = text.Replace( "\n", "\r\n" );

					// Write the text.
					sw_.Write( text );
					
					ok = true;
				}
			}
			catch
			{
				Release();
				ok = false;
			}

			return ok;
		}

		public void CutPaper()
		{
			try
			{
				// The blank line and row of asterisks mark where one receipt ends in the file.
				sw_.WriteLine();
				sw_.WriteLine( "******************************" );
			}
			catch
			{
				Release();
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Does the same as Release, so disposing after Release is harmless.
		/// </summary>
		public void Dispose()
		{
			if( sw_ != null )
			{
				sw_.Close();
				sw_ = null;
			}
		}

		#endregion

		#region Private Datamembers
		// Data Members
		private StreamWriter sw_;
		private readonly string fileName_;

		private static SimpleLogger logger_;
		#endregion
	}
}
