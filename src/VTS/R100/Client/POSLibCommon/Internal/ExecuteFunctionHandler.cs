using System;
using System.Collections.Specialized;

using Galsabex.Payments.Core;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal
{
	/// <summary>
	/// Runs a terminal function on a pool thread and hands its result to the completion delegate.
	/// </summary>
	internal class ExecuteFunctionHandler
	{
		private NameValueCollection arguments_;
		private ExecuteCompleteDelegate handler_;
		private InternalFunctionDelegate function_;
		private TaskPoolCE threadPool_;

		public ExecuteFunctionHandler(NameValueCollection arguments, ExecuteCompleteDelegate handler, InternalFunctionDelegate function, TaskPoolCE threadPool)
		{
			arguments_ = arguments;
			handler_ = handler;
			function_ = function;
			threadPool_ = threadPool;
		}

		/// <summary>
		/// Schedules the function; Start returns at once.
		/// </summary>
		public void Start()
		{
			threadPool_.ScheduleTask(new TaskProcessor(Execute));
		}

		/// <summary>
		/// Runs on a pool thread.
		/// </summary>
		private void Execute()
		{
			ExecuteFunctionResult result = function_(arguments_);
			if (handler_ != null)
				handler_(result);
		}
	}
}
