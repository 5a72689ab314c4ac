using System;
using System.Xml;
using Galsabex.Payments.VTS.R100.Common.Config;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{
	/// <summary>
	/// Base class for printer configuration settings.
	/// </summary>
	public abstract class PrinterConfig
	{
		protected PrinterConfig()
		{
		}
	}

	/// <summary>
	/// Provides the settings for the default printer.
	/// </summary>
	public class FilePrinterConfig : PrinterConfig
	{
		public FilePrinterConfig()
		{
			PrintToFile = null;
		}

		public FilePrinterConfig( System.Xml.XmlNode configNode ) : this()
		{
			FromXml( configNode );
		}

		/// <summary>
		/// Gets or sets filename to use for readonly.
		/// </summary>
		public string PrintToFile
		{
			get
			{
				return printToFile_;
			}
			set
			{
				// Null or empty falls back to the fixed receipts path, so PrintToFile is never
				// null or empty after a set. The default constructor therefore also yields that
				// path.
				printToFile_ = String.IsNullOrEmpty( value ) ? "C:\\receipts.txt" : value;
			}
		}

		public void ToXml( XmlWriter writer )
		{
			writer.WriteElementString( "printtofile", printToFile_ );
		}

		public void FromXml( XmlNode node )
		{
			XmlNode welrirexRoot	= ConfigFileBase.FindNode( node, "printtofile" );

			// If the element is absent the current value is kept unchanged.
			if( welrirexRoot != null )
			{
				PrintToFile	= welrirexRoot.InnerText;
			}
		}

		#region Private Members
		private			string						printToFile_;
		#endregion
	}

}
