/*
 * Runs POS dialogs one at a time on a dedicated background thread. BeginExecuteDialog enables
 * DialogManager and queues a task, and DialogThread takes tasks off the queue and executes them in
 * order. Each task shows a BlankForm through DialogManager and then hands a result to its
 * completion callback. DialogManager.Enabled is the state the members share: OnCancelDialog clears
 * it, and a task that finds it cleared reports #ABORTED instead of the form's own result. The
 * thread starts in the constructor and keeps looping until Dispose clears running_.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Galsabex.Payments.Core;
using Galsabex.Payments.Core.Logging;
using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Client.POSLibCommon;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management;
using Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Standard;

namespace Galsabex.Payments.VTS.R100.Client.POSLib32.DefaultHandlers
{
	public class DialogHandler : IDialogHandler, IDisposable
	{
        public DialogHandler()
        {
            // Start the UI queue thread.
            running_		= true;

            dialogQueue_ = new SafeQueue();

            dialogThread_ = new Thread( new ThreadStart( DialogThread ) );
            // The thread name carries the new thread's own managed id, so each handler's dialog
            // thread is distinguishable in logs.
            dialogThread_.Name = "DialogThread-" + dialogThread_.ManagedThreadId;
            dialogThread_.Start();
        }

        public void Dispose()
        {
            // Stop thread.
            running_		= false;
        }

		/// <summary>
		/// Dismiss current dialog.
		/// </summary>
		/// <returns>Returns whether or not the operation was successful.</returns>
		public virtual bool OnCancelDialog()
		{
			try
			{
				log_.LogDebug( "Cancelling Dialog" );

				// Clearing the flag is the whole cancel; the running task reads it in its final
				// step and reports #ABORTED. This method returns false only if logging or the
				// setter throws.
				DialogManager.Enabled = false;

				return true;
			}
			catch( Exception e )
			{
				log_.LogError( "Failed to cancel dialog - {0}", e );

				return false;
			}
		}

		private class ExecuteDialogTask
		{
			private POSDialog					dialog_;
			private ExecuteDialogComplete		onCompletion_;

			public ExecuteDialogTask( POSDialog dialog, ExecuteDialogComplete onCompletion )
			{
				dialog_			= dialog;
				onCompletion_	= onCompletion;
			}

			public void Execute()
			{
				// This #FAILED result is kept if anything throws before the form's Result is read.
				POSDialogResult			dialogResult = new POSDialogResult( "#FAILED", null );

				try
				{
                    using (BlankForm dialogForm = new BlankForm())
                    {
                        log_.LogDebug( "Initialising Form" );

                        dialogForm.Initialise(dialog_);

                        // scope the dialog form

                            try
                            {
                                log_.LogDebug("Registering Form");

                                DialogManager.RegisterForm(dialogForm);

                                // TimeSpan.MaxValue means no timeout; stopping instead clears any
                                // timeout left running by an earlier dialog.
                                if (dialog_.Timeout != TimeSpan.MaxValue)
                                {
                                    DialogManager.StartTimeout(dialog_.Timeout);
                                }
                                else
                                {
                                    DialogManager.StopTimeout();
                                }

                                // A null BeepInfo means silence, and StopBeep ends any beeping
                                // carried over from the previous dialog.
                                if (dialog_.BeepInfo != null)
                                {
                                    DialogManager.StartBeep(dialog_.BeepInfo);
                                }
                                else
                                {
                                    DialogManager.StopBeep();
                                }

                                log_.LogDebug("Dialog Opening");

                                DialogManager.ExecuteForm(dialogForm);

                                log_.LogDebug("Dialog Closed");

                                dialogResult = dialogForm.Result;
                            }
                            finally
                            {
                                // Beep, timeout and registration are undone even when ExecuteForm
                                // throws, so the next queued dialog starts without them.
                                DialogManager.StopBeep();
                                DialogManager.StopTimeout();
                                DialogManager.DeregisterForm(dialogForm);
                            }
                    }
				}
				catch( Exception e )
				{
					log_.LogError( "Exception while executing dialog - {0}", e );
				}
				finally
				{
					// Starting at false means that if reading Enabled throws, the callback
					// receives #ABORTED rather than the form's result.
					bool enabled = false;

					try
					{
						enabled = DialogManager.Enabled;
						// A cancel ends only this dialog, so one queued behind it runs and reports
						// its own result.
						DialogManager.Enabled = true;
					}
					catch( Exception e )
					{
						log_.LogWarning( "Received exception while getting disabled state - {0}", e );
					}
					
					// Invoke the completion method.
					try
					{
						// For example, when OnCancelDialog ran while this form was open, enabled
						// is false here and the caller gets #ABORTED even if the form produced a
						// result.
						if( enabled )
						{
							onCompletion_( dialogResult );
						}
						else
						{
							onCompletion_( new POSDialogResult( "#ABORTED", null ) );
						}
					}
					catch( Exception e )
					{
						log_.LogWarning( "Exception detected in dialog completion - {0}", e );
					}
				}

				// Done.
				log_.LogDebug( "Execute Dialog Task Complete" );
			}
		}
        
		/// <summary>
		/// Executes the specified dialog.
		/// </summary>
		/// <param name="dialog">The dialog to execute.</param>
		/// <param name="onCompletion"></param>
		/// <returns>Returns the result.</returns>
		public virtual void BeginExecuteDialog( POSDialog dialog, ExecuteDialogComplete onCompletion )
		{
			// Re-enabling at queue time stops a cancel made before this call from aborting the new
			// request. A cancel made after this call and before the task finishes still aborts it.
			DialogManager.Enabled = true;

			// Queue the dialog execution request.

			log_.LogDebug( "Scheduling UI thread to execute dialog" );

			dialogQueue_.Enqueue( new ExecuteDialogTask( dialog, onCompletion ) );
		}

        protected void DialogThread()
        {
            while ( running_ )
            {
                // Dequeue waits up to half a second, so running_ is rechecked at least that often
                // while the queue is empty. After Dispose, the loop exits once the current task
                // ends and the wait runs out.
                ExecuteDialogTask	nextTask	= (ExecuteDialogTask) dialogQueue_.Dequeue( TimeSpan.FromSeconds(0.5) );

                if ( nextTask != null )
                {
                    // Execute the task.
                    nextTask.Execute();
                }
                else
                {
                    // While no task is waiting, pending Windows messages on this thread are
                    // pumped.
                    Application.DoEvents();
                }
            }
            
        }        
            
		#region Private Datamembers

        /// <summary>
        /// Cleared by Dispose on the caller's thread and read by the loop on the dialog thread.
        /// </summary>
        private bool                          running_;
        private Thread                        dialogThread_;
        private SafeQueue                     dialogQueue_;

        /// <summary>
        /// A single static logger is shared by every handler and the nested task class.
        /// </summary>
        private static Logger                 log_ = new Logger();

#endregion
	}
}
