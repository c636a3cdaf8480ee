using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using TACLibrary.Config;
using TACResources.ViewModels;

namespace TACResources
{
	/// <summary>
	/// Shows the program's dialogs: message boxes, error dialogs, content dialogs, file dialogs, and
	/// the busy state with its progress window (message, progress, cancel).
	/// </summary>
	public class DialogService : BaseVM
	{
		private static DialogService _instance;

		private readonly Dictionary<FolderType, string> _lastFolders = new Dictionary<FolderType, string>();
		private int _busyCount;
		private int _windowCount;
		private Window _progressWindow;
		private Window _disabledOwner;
		private bool _isCancellable;
		private bool _isCancelling;
		private bool _showProgress;
		private string _message;
		private double _progress;

		public static DialogService Instance
		{
			get { return _instance ?? (_instance = new DialogService()); }
		}

		private DialogService()
		{
		}

		#region Busy state and progress

		/// <summary>
		/// Raised on every change of IsCancelling.
		/// </summary>
		public event Action IsCancellingChanged;

		/// <summary>
		/// Whether the progress window offers Cancel.
		/// </summary>
		public bool IsCancellable
		{
			get { return _isCancellable; }
			set { SetField(ref _isCancellable, value); }
		}

		/// <summary>
		/// Set when the user presses Cancel; the running work polls it (or listens to IsCancellingChanged).
		/// </summary>
		public bool IsCancelling
		{
			get { return _isCancelling; }
			set
			{
				if (SetField(ref _isCancelling, value))
					IsCancellingChanged?.Invoke();
			}
		}

		/// <summary>
		/// Text of the progress window (a default text when null).
		/// </summary>
		public string Message
		{
			get { return _message; }
			set { SetField(ref _message, value); }
		}

		/// <summary>
		/// Fraction done, 0 to 1; may be set from a worker thread.
		/// </summary>
		public double Progress
		{
			get { return _progress; }
			set { SetField(ref _progress, value); }
		}

		/// <summary>
		/// Whether the progress bar shows Progress (otherwise it runs without measure).
		/// </summary>
		public bool ShowProgress
		{
			get { return _showProgress; }
			set { SetField(ref _showProgress, value); }
		}

		/// <summary>
		/// Busy scope for work on the UI thread: shows the progress window (with Cancel if asked) until disposed.
		/// </summary>
		public IDisposable Begin(bool canCancel = false)
		{
			bool wasCancellable = IsCancellable;
			IsCancellable = canCancel;
			IsCancelling = false;
			BeginProcess();
			return new Scope(() =>
			{
				EndProcess();
				IsCancellable = wasCancellable;
			});
		}

		/// <summary>
		/// Enters the busy state (wait cursor); with showWindow the progress window shows too, blocking
		/// the window below it. Calls nest; each must be paired with EndProcess of the same flag.
		/// </summary>
		public void BeginProcess(bool showWindow = true)
		{
			if (_busyCount++ == 0)
				Mouse.OverrideCursor = Cursors.Wait;
			if (showWindow && _windowCount++ == 0)
				OpenProgressWindow();
		}

		/// <summary>
		/// Leaves the busy state entered by BeginProcess with the same flag.
		/// </summary>
		public void EndProcess(bool showWindow = true)
		{
			if (showWindow && _windowCount > 0 && --_windowCount == 0)
				CloseProgressWindow();
			if (_busyCount > 0 && --_busyCount == 0)
				Mouse.OverrideCursor = null;
		}

		private void OpenProgressWindow()
		{
			TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
			text.SetBinding(TextBlock.TextProperty, new Binding("Message") { TargetNullValue = "Please wait..." });
			ProgressBar bar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 1 };
			bar.SetBinding(ProgressBar.ValueProperty, new Binding("Progress") { Mode = BindingMode.OneWay });
			bar.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding("ShowProgress") { Converter = new InvertConverter() });
			Button cancel = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
			cancel.SetBinding(UIElement.VisibilityProperty, new Binding("IsCancellable") { Converter = new BooleanToVisibilityConverter() });
			cancel.SetBinding(UIElement.IsEnabledProperty, new Binding("IsCancelling") { Converter = new InvertConverter() });
			cancel.Click += (s, e) => IsCancelling = true;

			StackPanel panel = new StackPanel { Margin = new Thickness(12) };
			panel.Children.Add(text);
			panel.Children.Add(bar);
			panel.Children.Add(cancel);

			Window owner = GetActiveWindow();
			_progressWindow = new Window
			{
				Title = "Working",
				Width = 320,
				SizeToContent = SizeToContent.Height,
				ResizeMode = ResizeMode.NoResize,
				WindowStyle = WindowStyle.ToolWindow,
				ShowInTaskbar = false,
				Owner = owner,
				WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
				DataContext = this,
				Content = panel
			};
			// Only EndProcess closes it.
			_progressWindow.Closing += (s, e) => e.Cancel = _progressWindow != null;
			if (owner != null)
			{
				owner.IsEnabled = false;
				_disabledOwner = owner;
			}
			_progressWindow.Show();
			// Let the window draw even when the caller keeps the UI thread busy.
			_progressWindow.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
		}

		private void CloseProgressWindow()
		{
			Window window = _progressWindow;
			_progressWindow = null;
			if (_disabledOwner != null)
			{
				_disabledOwner.IsEnabled = true;
				_disabledOwner = null;
			}
			if (window != null)
				window.Close();
		}

		private sealed class Scope : IDisposable
		{
			private Action _end;

			public Scope(Action end)
			{
				_end = end;
			}

			public void Dispose()
			{
				_end?.Invoke();
				_end = null;
			}
		}

		private sealed class InvertConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return !(bool)value;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return !(bool)value;
			}
		}

		#endregion

		#region Messages and dialogs

		/// <summary>
		/// Message box; true for OK/Yes, false for No (and Cancel of OKCancel), null for Cancel of
		/// YesNoCancel or when closed.
		/// </summary>
		public bool? ShowMessage(string message, string title = null, DialogButton buttons = DialogButton.OK)
		{
			MessageBoxButton boxButtons;
			MessageBoxImage image = MessageBoxImage.Question;
			switch (buttons)
			{
				case DialogButton.OKCancel: boxButtons = MessageBoxButton.OKCancel; break;
				case DialogButton.YesNo: boxButtons = MessageBoxButton.YesNo; break;
				case DialogButton.YesNoCancel: boxButtons = MessageBoxButton.YesNoCancel; break;
				default: boxButtons = MessageBoxButton.OK; image = MessageBoxImage.Information; break;
			}
			Window owner = GetActiveWindow();
			MessageBoxResult result = owner != null
				? MessageBox.Show(owner, message, title ?? string.Empty, boxButtons, image)
				: MessageBox.Show(message, title ?? string.Empty, boxButtons, image);
			switch (result)
			{
				case MessageBoxResult.OK:
				case MessageBoxResult.Yes:
					return true;
				case MessageBoxResult.No:
					return false;
				case MessageBoxResult.Cancel:
					return buttons == DialogButton.YesNoCancel ? (bool?)null : false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Error dialog: the header, the message (the exception's message by default) and the
		/// exception's details under an expander.
		/// </summary>
		public void ShowException(Exception ex, string dialogTitle = "Error", string dialogHeader = null, DialogButton buttons = DialogButton.OK, string errorMessage = null)
		{
			StackPanel panel = new StackPanel { MaxWidth = 500 };
			if (!string.IsNullOrEmpty(dialogHeader))
				panel.Children.Add(new TextBlock { Text = dialogHeader, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
			string message = errorMessage ?? ex?.Message;
			if (!string.IsNullOrEmpty(message) && message != dialogHeader)
				panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
			if (ex != null)
				panel.Children.Add(new Expander
				{
					Header = "Details",
					Content = new TextBox { Text = ex.ToString(), IsReadOnly = true, MaxHeight = 300, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
				});
			new DialogWindow(dialogTitle ?? "Error", panel, new DialogWindowOptions(buttons, showTitleBar: false), null).ShowDialog();
		}

		/// <summary>
		/// Error dialog with the message as its header.
		/// </summary>
		public void ShowException(Exception exception, string message)
		{
			ShowException(exception, "Error", message);
		}

		/// <summary>
		/// Shows the content in a modal dialog with the buttons; returns the pressed button's result.
		/// </summary>
		public bool? ShowDialog(string title, FrameworkElement content, DialogButton buttons = DialogButton.OK, Size? minimumContentSize = null,
			bool resizable = false, bool showMaximize = false, WindowState windowState = WindowState.Normal)
		{
			if (minimumContentSize.HasValue)
			{
				content.MinWidth = minimumContentSize.Value.Width;
				content.MinHeight = minimumContentSize.Value.Height;
			}
			DialogWindow window = new DialogWindow(title, content, new DialogWindowOptions(buttons, resizable: resizable, showTitleBar: false, hideMaximize: !showMaximize), null)
			{
				WindowState = windowState
			};
			window.ShowDialog();
			return window.Result;
		}

		#endregion

		#region File dialogs

		/// <summary>
		/// Asks for an existing file; false when cancelled.
		/// </summary>
		public bool ShowOpenFileDialog(string filter, string defaultExt, string initialDirectory, out string filePath)
		{
			OpenFileDialog dialog = new OpenFileDialog { Filter = filter, DefaultExt = defaultExt, InitialDirectory = initialDirectory ?? string.Empty };
			return ShowFileDialog(dialog, out filePath);
		}

		/// <summary>
		/// Asks for a file to write. filterOrExt is a filter or an extension such as ".txt". The dialog opens
		/// in the last folder used for the folder type. With addExtension, the extension of the filter's first
		/// pattern is appended when the chosen name lacks it (needed for extensions with several dots).
		/// </summary>
		public bool ShowSaveFileDialog(string title, string filterOrExt, out string path, FolderType folder = FolderType.Reports, string suggestedFileName = null, bool addExtension = false)
		{
			string filter = filterOrExt.StartsWith(".") ? string.Format("(*{0})|*{0}", filterOrExt) : filterOrExt;
			string extension = filter.Split('|').ElementAtOrDefault(1)?.Split(';')[0].TrimStart('*');
			SaveFileDialog dialog = new SaveFileDialog { Title = title, Filter = filter, DefaultExt = extension, FileName = suggestedFileName ?? string.Empty };
			if (!ShowFileDialog(dialog, folder, out path))
				return false;
			if (addExtension && !string.IsNullOrEmpty(extension) && !path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				path += extension;
			return true;
		}

		/// <summary>
		/// Asks for a file to write with the given filter.
		/// </summary>
		public bool ShowSaveFileDialogWithFilter(string title, string filter, out string path)
		{
			return ShowFileDialog(new SaveFileDialog { Title = title, Filter = filter }, out path);
		}

		/// <summary>
		/// Asks for an existing file, starting in the last folder used for the folder type.
		/// </summary>
		public bool ShowSelectFileDialog(string title, string filter, out string path, FolderType folder)
		{
			return ShowFileDialog(new OpenFileDialog { Title = title, Filter = filter }, folder, out path);
		}

		private bool ShowFileDialog(FileDialog dialog, FolderType folder, out string path)
		{
			string lastFolder;
			dialog.InitialDirectory = _lastFolders.TryGetValue(folder, out lastFolder) ? lastFolder : ConfigService.Instance.AnalysisResultsDirectory;
			if (!ShowFileDialog(dialog, out path))
				return false;
			_lastFolders[folder] = Path.GetDirectoryName(path);
			return true;
		}

		private static bool ShowFileDialog(FileDialog dialog, out string path)
		{
			Window owner = GetActiveWindow();
			bool ok = (owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true;
			path = ok ? dialog.FileName : null;
			return ok;
		}

		#endregion

		/// <summary>
		/// The application's active window (or its main window), to own dialogs.
		/// </summary>
		internal static Window GetActiveWindow()
		{
			Application app = Application.Current;
			if (app == null)
				return null;
			Window window = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
			return window != null && window.IsVisible ? window : null;
		}
	}
}
