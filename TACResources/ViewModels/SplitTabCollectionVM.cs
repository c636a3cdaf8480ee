using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace TACResources.ViewModels
{
	/// <summary>
	/// The tabs of a result view, laid out in up to two panes: Tabs1 holds the tabs whose TabIndex is 0,
	/// Tabs2 the others; with SplitOption.None every tab is in Tabs1. Removed tabs (RemoveTab) leave the
	/// collection; a tab may be popped out into its own window until CloseAllPopOuts.
	/// </summary>
	public class SplitTabCollectionVM : DisposableVM
	{
		private SplitOption _splitMode = SplitOption.SplitAll;
		private GridLength _row1Height = new GridLength(1, GridUnitType.Star);
		private GridLength _row2Height = new GridLength(1, GridUnitType.Star);
		private GridLength _col1Width = new GridLength(1, GridUnitType.Star);
		private GridLength _col2Width = new GridLength(1, GridUnitType.Star);
		private readonly Dictionary<TabVM, Window> _popOuts = new Dictionary<TabVM, Window>();

		public event EventHandler SplitModeChanged;

		public ObservableCollection<TabVM> AllTabs { get; private set; }

		public SplitTabCollectionVM()
		{
			AllTabs = new ObservableCollection<TabVM>();
			AllTabs.CollectionChanged += AllTabs_CollectionChanged;
		}

		#region Panes

		public IEnumerable<TabVM> Tabs1
		{
			get { return _splitMode == SplitOption.None ? AllTabs.ToArray() : AllTabs.Where(t => t.TabIndex <= 0).ToArray(); }
		}

		public IEnumerable<TabVM> Tabs2
		{
			get { return _splitMode == SplitOption.None ? new TabVM[0] : AllTabs.Where(t => t.TabIndex > 0).ToArray(); }
		}

		public SplitOption SplitMode
		{
			get { return _splitMode; }
			set
			{
				if (!SetField(ref _splitMode, value))
					return;
				OnPropertyChanged("Tabs1", "Tabs2");
				EnsureAtleastOneTabIsActive();
				SplitModeChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public GridLength Row1Height
		{
			get { return _row1Height; }
			set { SetField(ref _row1Height, value); }
		}

		public GridLength Row2Height
		{
			get { return _row2Height; }
			set { SetField(ref _row2Height, value); }
		}

		public GridLength Col1Width
		{
			get { return _col1Width; }
			set { SetField(ref _col1Width, value); }
		}

		public GridLength Col2Width
		{
			get { return _col2Width; }
			set { SetField(ref _col2Width, value); }
		}

		/// <summary>
		/// Makes the tab the active one of its pane (the pane's other tabs become inactive); a popped-out
		/// tab's window is brought forward.
		/// </summary>
		public void ActiveTab(TabVM tab)
		{
			foreach (TabVM other in PaneOf(tab).Where(t => t != tab))
				other.IsActive = false;
			tab.IsActive = true;
			Window window;
			if (_popOuts.TryGetValue(tab, out window))
				window.Activate();
		}

		/// <summary>
		/// Leaves exactly one active tab in each pane that has visible tabs: the first active one, or
		/// else the first visible one.
		/// </summary>
		public void EnsureAtleastOneTabIsActive()
		{
			foreach (TabVM[] pane in new[] { Tabs1.ToArray(), Tabs2.ToArray() })
			{
				TabVM active = pane.FirstOrDefault(t => t.IsActive && !t.IsHidden) ?? pane.FirstOrDefault(t => !t.IsHidden);
				foreach (TabVM tab in pane)
					tab.IsActive = tab == active;
			}
		}

		private IEnumerable<TabVM> PaneOf(TabVM tab)
		{
			return Tabs1.Contains(tab) ? Tabs1 : Tabs2;
		}

		private void AllTabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (TabVM tab in e.OldItems)
				{
					tab.OnRemoved -= Tab_OnRemoved;
					tab.PropertyChanged -= Tab_PropertyChanged;
					ClosePopOut(tab);
				}
			if (e.NewItems != null)
				foreach (TabVM tab in e.NewItems)
				{
					tab.OnRemoved += Tab_OnRemoved;
					tab.PropertyChanged += Tab_PropertyChanged;
				}
			OnPropertyChanged("Tabs1", "Tabs2");
		}

		private void Tab_OnRemoved(object sender, EventArgs e)
		{
			TabVM tab = (TabVM)sender;
			bool wasActive = tab.IsActive;
			AllTabs.Remove(tab);
			if (wasActive)
				EnsureAtleastOneTabIsActive();
		}

		private void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TabIndex")
				OnPropertyChanged("Tabs1", "Tabs2");
		}

		#endregion

		#region Pop-outs

		/// <summary>
		/// Shows the tab's view in its own window; closing that window docks the tab back. While popped
		/// out, the pane must not show the tab's view (a view has one parent): bind to IsPopOut.
		/// </summary>
		public void PopOut(TabVM tab)
		{
			if (_popOuts.ContainsKey(tab))
				return;
			tab.IsPopOut = true;
			Window window = new Window { Title = tab.Title, Width = 800, Height = 600, Owner = DialogService.GetActiveWindow(), Content = tab.View };
			window.Closed += (s, e) =>
			{
				window.Content = null;
				_popOuts.Remove(tab);
				tab.IsPopOut = false;
			};
			_popOuts.Add(tab, window);
			window.Show();
		}

		private void ClosePopOut(TabVM tab)
		{
			Window window;
			if (_popOuts.TryGetValue(tab, out window))
				window.Close();
		}

		public void CloseAllPopOuts()
		{
			foreach (TabVM tab in _popOuts.Keys.ToArray())
				ClosePopOut(tab);
		}

		#endregion

		/// <summary>
		/// Drop-down that sets the split mode.
		/// </summary>
		public FrameworkElement GetSplitOptionButton()
		{
			ComboBox box = new ComboBox { ItemsSource = Enum.GetValues(typeof(SplitOption)), DataContext = this, ToolTip = "Split Mode", MinWidth = 90 };
			box.SetBinding(Selector.SelectedItemProperty, new Binding("SplitMode") { Mode = BindingMode.TwoWay });
			return box;
		}

		/// <summary>
		/// Closes the pop-outs and lets go of the tabs; the tabs' owners dispose them.
		/// </summary>
		protected override void OnDispose()
		{
			CloseAllPopOuts();
			foreach (TabVM tab in AllTabs)
			{
				tab.OnRemoved -= Tab_OnRemoved;
				tab.PropertyChanged -= Tab_PropertyChanged;
			}
			AllTabs.CollectionChanged -= AllTabs_CollectionChanged;
			base.OnDispose();
		}
	}
}
