using System;


namespace TACViewerLibrary.Graph.WikiPathways
{
	public class FileDialogEventArgs : EventArgs
	{
		/// <summary>
		/// Setting FileName also updates IsFileNameProvided, so null, empty or whitespace-only
		/// names count as not provided.
		/// </summary>
		private string _fileName;

		/// <summary>
		/// Is the value of <see cref="FileName"/> provided.
		/// </summary>
		public bool IsFileNameProvided { get; private set; }

		/// <summary>
		/// File name filter for file dialog.
		/// </summary>
		public string Filter { get; private set; }

		/// <summary>
		/// The default extension for file dialog
		/// </summary>
		public string DefaultExtension { get; private set; }

		/// <summary>
		/// The name of the file selected from dialog.
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				IsFileNameProvided = !string.IsNullOrWhiteSpace(_fileName);
			}
		}

		/// <param name="filter">File name filter. Has the format:[File type description]|[file name filter]. 
		/// E.g. Text documents(.txt)|*.txt.</param>
		public FileDialogEventArgs(string filter, string defaultExtension)
		{
			DefaultExtension = defaultExtension;
			Filter = filter;
		}
	}
}
