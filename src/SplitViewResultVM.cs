 /*
  * Base for result views that lay their tabs out in a split grid. The constructor restores the
  * split mode and the four row and column star sizes from settings. Initialize re-selects the last
  * active tab in each of the two tab lists, and OnSave writes the same SplitView_* keys back, so
  * the keys read and the keys written must stay in step. Subclasses add their tabs in their
  * constructors, before Initialize runs, because Initialize indexes into Tabs1 and Tabs2.
  * OnDispose disposes the tab collection and clears it, and after that OnSave returns early.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary
{
	public abstract class SplitViewResultVM : ResultViewVM
	{
		/// <summary>
		/// Settings store shared with subclasses; every SplitView_* key is read from it and written
		/// back to it.
		/// </summary>
		protected readonly ViewerSetting _settings;

		public SplitTabCollectionVM TabCollection { get; private set; }

		public SplitViewResultVM(string title, ViewerSetting settings, SplitOption defaultSplitOption = SplitOption.SplitAll)
			: base(title)
		{
			_settings = settings;

			TabCollection = new SplitTabCollectionVM();

			// Get from settings the previous split mode, row heights, and col widths
			if (!Enum.TryParse(_settings.Get<string>("SplitView_SplitMode", defaultSplitOption.ToString()), true, out SplitOption splitOption))
				splitOption = defaultSplitOption;
			// The stored mode is parsed case-insensitively. A missing key yields the default
			// option's own name, and a string that does not parse also falls back to
			// defaultSplitOption.
			TabCollection.SplitMode = splitOption;

			// A size is applied only when its key exists and the value is positive, so a zero or
			// negative stored value keeps the collection's default. Sizes are restored as star
			// units, which are proportions rather than pixels.
			if (_settings.Get("SplitView_Row1Height", out double gridHeight) && gridHeight > 0)
				TabCollection.Row1Height = new GridLength(gridHeight, GridUnitType.Star);
			if (_settings.Get("SplitView_Row2Height", out gridHeight) && gridHeight > 0)
				TabCollection.Row2Height = new GridLength(gridHeight, GridUnitType.Star);
			if (_settings.Get("SplitView_Col1Width", out double gridWidth) && gridWidth > 0)
				TabCollection.Col1Width = new GridLength(gridWidth, GridUnitType.Star);
			if (_settings.Get("SplitView_Col2Width", out gridWidth) && gridWidth > 0)
				TabCollection.Col2Width = new GridLength(gridWidth, GridUnitType.Star);

			// Make sure the gridlengths don't lead to a situation where the ContrastSampleMatrixList's border gets cropped (known WPF bug)
			if (TabCollection.Row1Height.Value == TabCollection.Row2Height.Value)
				TabCollection.Row2Height = new GridLength(TabCollection.Row2Height.Value * 0.99, GridUnitType.Star);
			// The comparison is exact. For example, equal widths of 2 and 2 become 2 and 1.98,
			// while widths that differ at all are left as they are.
			if (TabCollection.Col1Width.Value == TabCollection.Col2Width.Value)
				TabCollection.Col2Width = new GridLength(TabCollection.Col2Width.Value * 0.99, GridUnitType.Star);


			// The tab collection builds the split-option selector, which goes in the right region
			// with a 10-unit left margin.
			RightRegion = TabCollection.GetSplitOptionButton();
			RightRegion.Margin = new Thickness(10, 0, 0, 0);
		}

		/// <summary>
		/// Each stored index is applied only when it is 0 or more and below the current tab count.
		/// A saved -1, meaning no active tab, or an index beyond a now shorter list is skipped.
		/// EnsureAtleastOneTabIsActive then covers any list left without an active tab.
		/// </summary>
		public override void Initialize()
		{

			// Load up the currently active tab from last time
			int selectionIndex = _settings.Get<int>("SplitView_SelectionIndex1", -1);
			if (selectionIndex >= 0)
			{
				TabVM[] tabs = TabCollection.Tabs1.ToArray();
				if (selectionIndex < tabs.Length)
					TabCollection.ActiveTab(tabs[selectionIndex]);
			}
			selectionIndex = _settings.Get<int>("SplitView_SelectionIndex2", -1);
			if (selectionIndex >= 0)
			{
				TabVM[] tabs = TabCollection.Tabs2.ToArray();
				if (selectionIndex < tabs.Length)
					TabCollection.ActiveTab(tabs[selectionIndex]);
			}
			TabCollection.EnsureAtleastOneTabIsActive();
		}

		/// <summary>
		/// Null tabs are ignored, so callers can pass an optional tab without checking it first.
		/// </summary>
		protected void AddTab(TabVM tab)
		{
			if (tab != null)
				TabCollection.AllTabs.Add(tab);
		}

		#region OnSave

		/// <summary>
		/// Pop-outs are closed before the sizes and selections are read. The active tab of each
		/// list is stored as its position in that list, or -1 when none is active, and Initialize
		/// reads those same positions back.
		/// </summary>
		protected override void OnSave()
		{
			if (TabCollection == null)
				return;

			// Close all pop-out tabs
			TabCollection.CloseAllPopOuts();

			// Save the tab grid's settings for when you re-open it
			_settings.Set("SplitView_SplitMode", TabCollection.SplitMode.ToString());
			_settings.Set("SplitView_Row1Height", TabCollection.Row1Height.Value);
			_settings.Set("SplitView_Row2Height", TabCollection.Row2Height.Value);
			_settings.Set("SplitView_Col1Width", TabCollection.Col1Width.Value);
			_settings.Set("SplitView_Col2Width", TabCollection.Col2Width.Value);

			// Save the split view's currently active tab
			List<TabVM> tabs = TabCollection.Tabs1.ToList();
			TabVM selectedTab = tabs.FirstOrDefault(t => t.IsActive);
			_settings.Set("SplitView_SelectionIndex1", selectedTab != null ? tabs.IndexOf(selectedTab) : -1);

			tabs = TabCollection.Tabs2.ToList();
			selectedTab = tabs.FirstOrDefault(t => t.IsActive);
			_settings.Set("SplitView_SelectionIndex2", selectedTab != null ? tabs.IndexOf(selectedTab) : -1);

			base.OnSave();
		}

		#endregion

		#region OnDispose

		/// <summary>
		/// TabCollection is disposed at most once and then set to null. OnSave checks for that
		/// null, so a save after dispose writes nothing.
		/// </summary>
		protected override void OnDispose()
		{
			if (TabCollection != null)
			{
				TabCollection.Dispose();
				TabCollection = null;
			}
			base.OnDispose();
		}

		#endregion

		#region CreateNewView

		protected override FrameworkElement CreateNewView()
		{
			return new SplitViewResultView();
		}

		#endregion
	}
}
