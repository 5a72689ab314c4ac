// The way a POS program uses the library: set it up from a configuration file, open a session for
// a terminal, execute one function, print what came back, and close down.
//   Usage: Example.exe configFile terminal posLabel Name=Value...
using System;
using System.Collections.Specialized;

using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.Client.POSLib32;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;

namespace Galsabex.Payments.Examples
{
	public static class Example
	{
		public static int Main(string[] args)
		{
			new ConsoleAppender().Open();
			ServerAgent.Initialise(args[0]);
			ITerminalSession session = ServerAgent.CreateSession();
			try
			{
				if (!session.Open(args[1], args[2]))
				{
					Console.WriteLine("The session for terminal {0} did not open.", args[1]);
					return 1;
				}

				NameValueCollection arguments = new NameValueCollection();
				for (int i = 3; i < args.Length; i++)
				{
					int equals = args[i].IndexOf('=');
					arguments.Add(args[i].Substring(0, equals), args[i].Substring(equals + 1));
				}

				ExecuteFunctionResult result = session.ExecuteFunction(arguments);
				Console.WriteLine("Result: {0}", result.RequestResult);
				if (result.ReturnValues != null)
					foreach (string name in result.ReturnValues.Keys)
						Console.WriteLine("  {0} = {1}", name, result.ReturnValues[name]);

				session.Close();
				return result.RequestResult == RequestResult.OK ? 0 : 1;
			}
			finally
			{
				session.Dispose();
				ServerAgent.Finalise();
			}
		}
	}
}
