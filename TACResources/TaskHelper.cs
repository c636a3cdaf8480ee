using System;
using System.Threading;
using System.Threading.Tasks;

namespace TACResources
{
	/// <summary>
	/// Runs work off the UI thread and then calls back on the calling (UI) thread with the work's
	/// exception, or null when it succeeded. With showProgress, the dialog service's progress window
	/// is up while the work runs.
	/// </summary>
	public static class TaskHelper
	{
		/// <summary>
		/// Runs the work on the thread pool.
		/// </summary>
		public static void RunAsync(Action work, Action<Exception> onCompleted, bool showProgress)
		{
			SynchronizationContext context = CaptureContext();
			if (showProgress)
				BeginProgress();
			Task.Run(work).ContinueWith(task => context.Post(_ =>
			{
				if (showProgress)
					EndProgress();
				onCompleted(task.Exception?.GetBaseException());
			}, null));
		}

		/// <summary>
		/// Runs the work on its own thread, which is aborted when the token source is cancelled; the
		/// callback then gets an OperationCanceledException.
		/// </summary>
		public static void RunWithCancellableThread(Action work, Action<Exception> onCompleted, CancellationTokenSource cts, bool showProgress)
		{
			SynchronizationContext context = CaptureContext();
			if (showProgress)
				BeginProgress();
			CancellationTokenRegistration registration = default(CancellationTokenRegistration);
			Thread thread = new Thread(() =>
			{
				Exception error = null;
				try
				{
					try
					{
						work();
					}
					catch (ThreadAbortException)
					{
						Thread.ResetAbort();
						error = new OperationCanceledException(cts.Token);
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}
				finally
				{
					// An abort cannot interrupt a finally block, so the callback is always posted.
					context.Post(_ =>
					{
						registration.Dispose();
						if (showProgress)
							EndProgress();
						onCompleted(error);
					}, null);
				}
			});
			thread.IsBackground = true;
			thread.Start();
			registration = cts.Token.Register(thread.Abort);
		}

		/// <summary>
		/// The calling thread's context (the UI dispatcher's); without one, callbacks run on the thread pool.
		/// </summary>
		private static SynchronizationContext CaptureContext()
		{
			return SynchronizationContext.Current ?? new SynchronizationContext();
		}

		// Kept apart so that work run without progress never loads the WPF dialog service.
		private static void BeginProgress()
		{
			DialogService.Instance.BeginProcess();
		}

		private static void EndProgress()
		{
			DialogService.Instance.EndProcess();
		}
	}
}
