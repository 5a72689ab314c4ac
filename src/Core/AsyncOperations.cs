/*
 * Declares contracts for asynchronous reads: Begin takes a completion handler, End returns the
 * bytes as a ByteArray, and WaitForCompletion takes a timeout.
 */
namespace Galsabex.Payments.Core
{
	using System;

	public interface IAsyncOperation
	{
		bool WaitForCompletion(TimeSpan timeout);
	}

	public interface IMessageReadOperation : IAsyncOperation
	{
		void Begin(int maxBytes, EventHandler completionHandler);
		ByteArray End();
	}

	public interface IStreamReadOperation : IAsyncOperation
	{
		void Begin(int minBytes, int maxBytes, EventHandler completionHandler);
		ByteArray End();
	}

	public delegate void TaskProcessor();
}
