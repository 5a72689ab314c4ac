using System;
using System.Net;

using Galsabex.Payments.Core;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32
{
	/// <summary>
	/// A session with the Terminal Server, as ServerAgent creates it.
	/// </summary>
	internal class TerminalSession : TerminalSessionBase
	{
		public TerminalSession(IPEndPoint endPoint, TaskPoolCE threadPool) : base(endPoint, threadPool)
		{
		}
	}
}
