using System;

using Galsabex.Payments.Core;

namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal
{
	/// <summary>
	/// Runs the processing of a request from the Terminal Server (a dialog, print or cancel) on a
	/// pool thread.
	/// </summary>
	internal class DialogProcessHandler
	{
		private object request_;
		private DialogProcessDelegate process_;
		private TaskPoolCE threadPool_;

		public DialogProcessHandler(object request, DialogProcessDelegate process, TaskPoolCE threadPool)
		{
			request_ = request;
			process_ = process;
			threadPool_ = threadPool;
		}

		/// <summary>
		/// Schedules the processing; Start returns at once.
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
			process_(request_);
		}
	}
}
