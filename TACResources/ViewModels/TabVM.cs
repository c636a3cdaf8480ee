using System;
using System.Windows;

namespace TACResources.ViewModels
{
	/// <summary>
	/// One tab of a split tab collection: a title, its lazily built view and its active, hidden,
	/// pop-out and removable state. TabIndex names the pane (0 = first, 1 = second) it sits in.
	/// </summary>
	public abstract class TabVM : DisposableVM
	{
		private string _title;
		private bool _isActive;
		private bool _isHidden;
		private bool _isPopOut;
		private bool _canRemove;
		private int _tabIndex;
		private FrameworkElement _view;

		/// <summary>
		/// Raised by RemoveTab; the owner takes the tab away and disposes it.
		/// </summary>
		public event EventHandler OnRemoved;

		protected TabVM(string title)
		{
			_title = title;
		}

		public string Title
		{
			get { return _title; }
			set { SetField(ref _title, value); }
		}

		/// <summary>
		/// Whether the tab is the selected one of its pane; a change runs OnIsActiveChanged.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (SetField(ref _isActive, value))
					OnIsActiveChanged();
			}
		}

		public bool IsHidden
		{
			get { return _isHidden; }
			set { SetField(ref _isHidden, value); }
		}

		/// <summary>
		/// True while the tab is shown in its own window instead of its pane.
		/// </summary>
		public bool IsPopOut
		{
			get { return _isPopOut; }
			internal set { SetField(ref _isPopOut, value); }
		}

		/// <summary>
		/// Whether the user may close the tab (user-made tabs).
		/// </summary>
		public bool CanRemove
		{
			get { return _canRemove; }
			set { SetField(ref _canRemove, value); }
		}

		public int TabIndex
		{
			get { return _tabIndex; }
			set { SetField(ref _tabIndex, value); }
		}

		/// <summary>
		/// The tab's content, built on first use with this view model as its DataContext.
		/// </summary>
		public FrameworkElement View
		{
			get
			{
				if (_view == null)
				{
					_view = CreateNewView();
					_view.DataContext = this;
				}
				return _view;
			}
		}

		protected abstract FrameworkElement CreateNewView();

		protected virtual void OnIsActiveChanged()
		{
		}

		/// <summary>
		/// Closes the tab: tells the owner through OnRemoved.
		/// </summary>
		public void RemoveTab()
		{
			OnRemoved?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnDispose()
		{
			_view = null;
			base.OnDispose();
		}
	}
}
