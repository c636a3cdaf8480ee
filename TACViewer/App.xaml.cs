using System.IO;
using System.Windows;
using System.Windows.Threading;
using TACLibrary;
using TACResources;
using TACViewerLibrary;

namespace TACViewer
{
	/// <summary>
	/// The start: opens the result file named on the command line in the viewer window. Closing the
	/// window disposes the viewer, which saves the result.
	/// </summary>
	public partial class App : Application
	{
		private TACViewerVM _viewer;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			DispatcherUnhandledException += App_DispatcherUnhandledException;
			if (e.Args.Length != 1 || !File.Exists(e.Args[0]))
			{
				DialogService.Instance.ShowMessage("Usage: TACViewer.exe <result file.tacx>");
				Shutdown(1);
				return;
			}
			_viewer = new TACViewerVM();
			_viewer.Load(e.Args[0]);
			_viewer.Show();
			// Load's progress window came first; the viewer's window is the one whose closing ends the program.
			MainWindow = Windows[Windows.Count - 1];
			ShutdownMode = ShutdownMode.OnMainWindowClose;
		}

		/// <summary>
		/// An unhandled error marks the viewer as crashed, so closing it keeps the settings saved last
		/// time, and then closes it.
		/// </summary>
		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Logger.LogException(e.Exception);
			DialogService.Instance.ShowException(e.Exception);
			e.Handled = true;
			if (_viewer != null)
			{
				_viewer.Crashed = true;
				_viewer.Dispose();
			}
			Shutdown(1);
		}
	}
}
