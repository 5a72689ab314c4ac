/*
 * Print-receipt request that carries receipt text and a receipt type. FromXml needs a
 * print-receipt element holding receipt-data and takes an optional receipt-type. Any failure while
 * reading becomes an InvalidVTSLinkMessageException. ToXml writes both elements every time,
 * passing the text through VTSLinkMessage.NormaliseXML.
 */
using System;
using System.Xml;
using Galsabex.Payments.Core.DeviceIndependent;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Request that asks for a receipt to be printed.
	/// </summary>
	public class VTSLinkPrintReceiptRequest : VTSLinkRequest
	{
		private ReceiptType receiptType_;
		private string receiptData_ = "";

		public VTSLinkPrintReceiptRequest() : base()
		{
		}

		public VTSLinkPrintReceiptRequest( string requestID, string receiptData) : base()
		{
			RequestID = requestID;
			receiptData_ = receiptData;
		}

		public VTSLinkPrintReceiptRequest( string requestID, string receiptData, ReceiptType receiptType ) : base()
		{
			RequestID = requestID;
			receiptData_ = receiptData;
			receiptType_ = receiptType;
		}

		public override void FromXml(XmlNode node)
		{
			try
			{
				XmlNode printReceiptNode = node[ "print-receipt" ];
				// If print-receipt is missing, this line throws; if receipt-data is missing, the
				// InnerText read below throws. The catch turns both into the format exception.
				XmlNode receiptDataNode = printReceiptNode[ "receipt-data" ];
				XmlNode receiptTypeNode = printReceiptNode[ "receipt-type" ];

				receiptData_ = receiptDataNode.InnerText;

				// Without a receipt-type element the current receiptType_ is kept, which for a new
				// instance is the ReceiptType default value.
				if( receiptTypeNode != null )
				{
					receiptType_ = (ReceiptType)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse( typeof(ReceiptType), receiptTypeNode.InnerText, true );
				}
			}
			catch
			{
				throw new InvalidVTSLinkMessageException( "cannot read Xml - format exception.");
			}
			// base.FromXml runs only after the receipt fields were read without error.
			base.FromXml (node);
		}

		public override string ToXml ()
		{
			string sRequest = "<print-receipt>";
			sRequest += "<receipt-data>";
			sRequest += VTSLinkMessage.NormaliseXML( receiptData_ );
			sRequest += "</receipt-data>";
			// String.Format writes the enum by its name, the form FromXml parses back.
			sRequest += String.Format( "<receipt-type>{0}</receipt-type>", receiptType_ );
			sRequest += "</print-receipt>";
			return GenerateRequestWrapper( sRequest );
		}

		public override VTSLinkResponse CreateResponse ()
		{
			VTSLinkPrintReceiptResponse response = new VTSLinkPrintReceiptResponse();
			response.RequestID = this.RequestID;
			return response;
		}

		/// <summary>
		/// The receipt text string
		/// </summary>
		public string ReceiptData
		{
			get
			{
				return receiptData_;
			}
			set
			{
				receiptData_ = value;
			}
		}

		/// <summary>
		/// The receipt type this receipt should show up on
		/// </summary>
		public ReceiptType ReceiptType
		{
			get
			{
				return receiptType_;
			}
			set
			{
				receiptType_ = value;
			}
		}
	}
}
