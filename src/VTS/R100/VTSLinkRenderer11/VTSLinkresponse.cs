using System;
using System.Xml;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.Core.DeviceIndependent;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// VTSLink message describing the result of a StartSession command.
	/// </summary>
	public class VTSLinkStartSessionResponse: VTSLinkResponse
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public VTSLinkStartSessionResponse()
		{			
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestID">Identifies request associated with this reponse.</param>
		/// <param name="resultCode"><see cref="ResultCode"/> for the outcome of the operation.</param>
		public VTSLinkStartSessionResponse(string requestID, ResultCode resultCode)
		{
			RequestID = requestID;
			resultCode_ = resultCode;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestID">Identifies request associated with this reponse.</param>
		/// <param name="resultCode"><see cref="ResultCode"/> for the outcome of the operation.</param>
		/// <param name="resultText"><see cref="ResultCode"/> for the outcome of the operation as
		/// a human readable text.</param>
		public VTSLinkStartSessionResponse(string requestID, ResultCode resultCode, string resultText)
		{
			RequestID = requestID;
			resultCode_ = resultCode;
			resultText_ = resultText;
		}

		/// <summary>
		/// Accepts a generic xml node element that contains start-session data formated as XML., and
		/// converts the xml into an instance of this object.
		/// </summary>
		/// <param name="node">Xml node element containing the start-session data.</param>
		public override void FromXml(XmlNode node)
		{
			// node is the wrapper whose first child holds the response element, and that element's
			// name is not checked here. A missing <result-code> yields a null node, and any
			// exception in this block becomes InvalidVTSLinkMessageException.
			try
			{
				// extract values from xml
				XmlNode resultCodeNode = node.FirstChild["result-code"];
				XmlNode resultTextNode = node.FirstChild["result-text"];

				// append values to object instance
				resultCode_ = (ResultCode)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(ResultCode), resultCodeNode.InnerText);
				// <result-text> is optional. Without it, ResultText keeps its current value, "" by
				// default.
				if(resultTextNode != null)resultText_ = resultTextNode.InnerText;
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format error.");
			}

			// on exit
			base.FromXml(node);						
		}

		/// <summary>
		/// Converts this object from its current state - into an XML strings that can be
		/// parsed with FromXml().
		/// </summary>
		/// <returns>String-based xml.</returns>
		public override string ToXml()
		{
			string response = "<start-session>";
			// An enum concatenates as its member name. For example, ResultCode.OK writes
			// OK, which is the text FromXml hands to Enum.Parse.
			response += "<result-code>" + resultCode_ + "</result-code>";

			// Text is written only for non-success results, so a ResultText set on an OK
			// response is not sent.
			if(resultText_ != null && resultCode_ != ResultCode.OK) 
			{
				// Only free text goes through NormaliseXML. The enum name does not.
				response += "<result-text>" + NormaliseXML(resultText_) + "</result-text>";
			}
			
			response += "</start-session>";
		  			
			return GenerateResponseWrapper(response);
		}
		
		/// <summary>
		/// Returns the result of a attempt to start a session.
		/// </summary>
		public ResultCode Result
		{
			get{return resultCode_;}
			set{resultCode_ = value;}
		}

		/// <summary>
		/// Returns a human-readable version of why a attempt to start a session failed.
		/// </summary>
		public string ResultText
		{
			get{return resultText_;}
			set{resultText_ = value;}
		}
		
		/// <summary>
		/// The result of the operation.
		/// </summary>
		private ResultCode resultCode_ = ResultCode.FAILED;
		
		/// <summary>
		/// Indicates why the attempt to start a session failed. E.g. "DLL broken".
		/// </summary>
		private string resultText_ = "";
	}


	/// <summary>
	/// VTSLink message describing the result of a Ping command.
	/// </summary>
	public class VTSLinkPingResponse: VTSLinkResponse
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public VTSLinkPingResponse()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestID">Identifies the ping request that was associated with this response.</param>
		public VTSLinkPingResponse(string requestID)
		{
			RequestID = requestID;
		}

		/// <summary>
		/// Accepts a generic xml node element that contains ping data formated as XML., and
		/// converts the xml into an instance of this object.
		/// </summary>
		/// <param name="node">Xml node element containing the ping data.</param>
		public override void FromXml(XmlNode node)
		{
			// A ping carries no fields, so only the element name is checked.
			if(node.FirstChild.Name != "ping")
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format error.");			
			}
			else base.FromXml(node);
		}

		/// <summary>
		/// Converts this object from its current state - into an XML strings that can be
		/// parsed with FromXml().
		/// </summary>
		/// <returns>String-based xml.</returns>
		public override string ToXml()
		{
			return GenerateResponseWrapper("<ping/>");
		}
	}


	/// <summary>
	/// VTSLink message describing the result of a PrintReceipt command.
	/// </summary>
	public class VTSLinkPrintReceiptResponse: VTSLinkResponse
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public VTSLinkPrintReceiptResponse()
		{
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestID">Request ID for which this response was generated.</param>
		/// <param name="printResult">Outcome of the print operation.</param>
		public VTSLinkPrintReceiptResponse(string requestID, ResultCode printResult)
		{
			printResult_ = printResult;
			RequestID = requestID;
		}
		
		/// <summary>
		/// Accepts a generic xml node element that contains print-receipt data formated as XML., and
		/// converts the xml into an instance of this object.
		/// </summary>
		/// <param name="node">Xml node element containing the print-receipt data.</param>
		public override void FromXml(XmlNode node)
		{
			// <printed-ok> holds a ResultCode name, not a boolean, e.g.
			// <printed-ok>FAILED</printed-ok>.
			try	
			{
				// extract xml
				XmlNode printOkNode = node.FirstChild["printed-ok"];
				// convert xml into target object state
				printResult_ = (ResultCode)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(ResultCode), printOkNode.InnerText);
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format error.");
			}
			// This is reached only when the fields parsed. It stays outside the try so that
			// exceptions from the base are not rewrapped.
			base.FromXml(node);						
		}

		/// <summary>
		/// Converts this object from its current state - into an XML strings that can be
		/// parsed with FromXml().
		/// </summary>
		/// <returns>String-based xml.</returns>
		public override string ToXml()
		{
			string response = "<print-receipt>";
			response += "<printed-ok>" + printResult_ + "</printed-ok>";
			response += "</print-receipt>";
			return GenerateResponseWrapper(response);
		}
		
		/// <summary>
		/// Result of the print operation.
		/// </summary>
		public ResultCode PrintResult
		{
			get{return printResult_;}
			set{printResult_ = value;}
		}

		
		/// <summary>
		/// Outcome of the print operation.
		/// </summary>
		private ResultCode printResult_ = ResultCode.FAILED;
	}

	/// <summary>
	/// VTSLink message describing the result of a request to display a 
	/// POS dialog box.
	/// </summary>
	public class VTSLinkDialogResponse: VTSLinkResponse
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public VTSLinkDialogResponse()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestID">Identifies the dialog request that was associated with this response.</param>
		/// <param name="dialogResult">PosDialogResponseMsg responsible for providing the result of the
		/// response as well as any data fields.</param>
		public VTSLinkDialogResponse(string requestID, POSDialogResult dialogResult)
		{
			RequestID = requestID;
			dialogResult_ = dialogResult;
		}

		/// <summary>
		/// Accepts a generic xml node element that contains dialog-result data formated as XML., and
		/// converts the xml into an instance of this object.
		/// </summary>
		/// <param name="node">Xml node element containing the dialog-result data.</param>
		public override void FromXml(XmlNode node)
		{
			// The result is taken as plain text, not parsed into ResultCode. A null Result set
			// through the property fails here and is reported as a format error.
			try	
			{
				// fetch xml sections
				XmlNode resultNode = node.FirstChild["result"];
				
				// convert xml into target object state
				dialogResult_.ResultCode = resultNode.InnerText;
				
				// dialog result fields present?
				if(node.FirstChild["fields"] != null)
				{
					XmlNode fieldsNode = node.FirstChild["fields"];
					// Every child of <fields> counts as one entry in document order, whatever its
					// element name.
					foreach(XmlNode fieldNode in fieldsNode.ChildNodes)
					{
						// Entries are appended, so values already in ResultData stay in front of
						// the parsed ones.
						dialogResult_.ResultData.Add(fieldNode.InnerText);
					}
				}
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - foramt error.");
			}
			base.FromXml(node);						
		}

		/// <summary>
		/// Converts this object from its current state - into an XML strings that can be
		/// parsed with FromXml().
		/// </summary>
		/// <returns>String-based xml.</returns>
		public override string ToXml()
		{
			string response = "<dialog-result>";
			// The result string is written as is. Only field values go through NormaliseXML.
			response += "<result>" + dialogResult_.ResultCode + "</result>";
			// <fields> is left out when ResultData is null or empty, so both cases read back as no
			// fields.
			if(dialogResult_.ResultData!=null && dialogResult_.ResultData.Count > 0)
			{
				response += "<fields>";
				foreach(string fieldData in dialogResult_.ResultData)
				{
		  			response += "<field>" + NormaliseXML(fieldData) + "</field>";
		  		}
				response += "</fields>";
			}
			response += "</dialog-result>";
			return GenerateResponseWrapper(response);
		}

		/// <summary>
		/// Outcome of a dialog-box request.
		/// </summary>
		public POSDialogResult Result
		{
			get{return dialogResult_;}
			set{dialogResult_ = value;}
		}

		/// <summary>
		/// Indicates the result of a POS dialog-box request.
		/// </summary>
		private POSDialogResult dialogResult_ = new POSDialogResult();
	}


	/// <summary>
	/// VTSLink message describing the result of a cancel dialog command.
	/// </summary>
	public class VTSLinkCancelDialogResponse: VTSLinkResponse
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public VTSLinkCancelDialogResponse()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="requestID">Identifies the cancel-dialog request that was associated with this response.</param>
		/// <param name="cancelResult">Indicates the outcome of the cancel-dialog command.</param>
		public VTSLinkCancelDialogResponse(string requestID, ResultCode cancelResult)
		{
			RequestID = requestID;
			cancelResult_ = cancelResult;
		}
		
		/// <summary>
		/// Accepts a generic xml node element that contains cancel-dialog data formated as XML., and
		/// converts the xml into an instance of this object.
		/// </summary>
		/// <param name="node">Xml node element containing the cancel-dialog data.</param>
		public override void FromXml(XmlNode node)
		{
			try	
			{
				// extract
				XmlNode resultNode = node.FirstChild["result"];
				
				// convert xml into target object state
				cancelResult_ = (ResultCode)Galsabex.Payments.Core.DeviceIndependent.Enum.Parse(typeof(ResultCode), resultNode.InnerText);
			}
			catch
			{
				throw new InvalidVTSLinkMessageException("cannot read xml - format error.");
			}
			
			// on exit.
			base.FromXml(node);						
		}

		/// <summary>
		/// Converts this object from its current state - into an XML strings that can be
		/// parsed with FromXml().
		/// </summary>
		/// <returns>String-based xml.</returns>
		public override string ToXml()
		{
			string response = "<cancel-dialog>";
			// Unless set by the constructor or the property, cancelResult_ holds ResultCode's zero
			// value, not FAILED as the other responses default to.
			response += "<result>" + cancelResult_ + "</result>";
			response += "</cancel-dialog>";
			return GenerateResponseWrapper(response);
		}

		/// <summary>
		/// Returns of Cancel Dialog request.
		/// </summary>
		public ResultCode CancelResult
		{
			get{return cancelResult_;}
			set{cancelResult_ = value;}
		}

		/// <summary>
		/// Outcome of the cancel-dialog command.
		/// </summary>
		private ResultCode cancelResult_;
	}
}
