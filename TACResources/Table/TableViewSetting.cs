using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace TACResources.Table
{
	/// <summary>
	/// The view state of one column in a <see cref="TableViewSetting"/>. A <see cref="ContrastIndex"/> of -1
	/// stands for the current contrast, so the view follows the contrast the table shows.
	/// </summary>
	public class ColumnSetting
	{
		public ColumnSetting()
		{
			Filters = new List<string>();
			FilterSelectedModes = new List<string>();
		}

		/// <summary>Snapshot of a column's state; its contrast index becomes -1 when it is <paramref name="contrastIndex"/>.</summary>
		public ColumnSetting(ColumnVM column, int? contrastIndex)
			: this()
		{
			ColumnKey = column.ColumnID.ColumnKey;
			ContrastIndex = contrastIndex.HasValue && column.ColumnID.ContrastIndex == contrastIndex ? -1 : column.ColumnID.ContrastIndex;
			IsVisible = column.IsVisible;
			ColumnOrderIndex = column.ColumnOrderIndex;
			ColumnWidth = column.ColumnWidth;
			FilterMode = column.FilterMode;
			SortDirection = column.SortDirection;
			foreach (var filter in column.Filters)
			{
				Filters.Add(filter.FilterString);
				FilterSelectedModes.Add(filter.SelectedMode);
			}
		}

		public string ColumnKey { get; set; }
		public int? ContrastIndex { get; set; }
		public bool IsVisible { get; set; }
		public int ColumnOrderIndex { get; set; }
		public double ColumnWidth { get; set; }
		public ColumnFilterMode FilterMode { get; set; }
		public ColumnSortDirection SortDirection { get; set; }

		/// <summary>Filter values (numbers in the EN culture, "T"/"F" for yes/no), parallel to <see cref="FilterSelectedModes"/>.</summary>
		public List<string> Filters { get; private set; }

		/// <summary>Filter operators ("&lt;", "&gt;", "Equals", …), parallel to <see cref="Filters"/>.</summary>
		public List<string> FilterSelectedModes { get; private set; }

		/// <summary>Whether this setting is for the column (key and contrast index) while contrast <paramref name="currentContrastIndex"/> is shown.</summary>
		internal bool Matches(string columnKey, int? columnContrastIndex, int? currentContrastIndex)
		{
			if (ColumnKey != columnKey)
			{
				return false;
			}
			return ContrastIndex == -1 ? columnContrastIndex.HasValue && columnContrastIndex == currentContrastIndex : ContrastIndex == columnContrastIndex;
		}

		internal XElement ToXml()
		{
			return new XElement("Column",
				new XAttribute("key", ColumnKey ?? string.Empty),
				ContrastIndex.HasValue ? new XAttribute("contrast", ContrastIndex.Value) : null,
				new XAttribute("visible", IsVisible),
				new XAttribute("order", ColumnOrderIndex),
				new XAttribute("width", ColumnWidth.ToString("R", CultureInfo.InvariantCulture)),
				new XAttribute("filterMode", FilterMode),
				new XAttribute("sort", SortDirection),
				Filters.Select((f, i) => new XElement("Filter", new XAttribute("value", f ?? string.Empty),
					new XAttribute("mode", i < FilterSelectedModes.Count ? FilterSelectedModes[i] ?? string.Empty : string.Empty))));
		}

		internal static ColumnSetting FromXml(XElement element)
		{
			var setting = new ColumnSetting
			{
				ColumnKey = (string)element.Attribute("key"),
				ContrastIndex = (int?)element.Attribute("contrast"),
				IsVisible = (bool)element.Attribute("visible"),
				ColumnOrderIndex = (int)element.Attribute("order"),
				ColumnWidth = double.Parse((string)element.Attribute("width"), CultureInfo.InvariantCulture),
				FilterMode = (ColumnFilterMode)Enum.Parse(typeof(ColumnFilterMode), (string)element.Attribute("filterMode")),
				SortDirection = (ColumnSortDirection)Enum.Parse(typeof(ColumnSortDirection), (string)element.Attribute("sort")),
			};
			foreach (var filter in element.Elements("Filter"))
			{
				setting.Filters.Add((string)filter.Attribute("value"));
				setting.FilterSelectedModes.Add((string)filter.Attribute("mode"));
			}
			return setting;
		}
	}

	/// <summary>
	/// A named table view: the state of every column. Built-in views come from the table
	/// (<see cref="IsDefault"/>); the user saves further views, which are kept in the table's settings.
	/// </summary>
	public class TableViewSetting
	{
		/// <param name="isStartView">The view the table opens with when it has no saved state.</param>
		/// <param name="isUserView">Saved by the user rather than built into the table.</param>
		public TableViewSetting(string name, bool isStartView = false, bool isUserView = false)
		{
			Name = name;
			IsStartView = isStartView;
			IsUserView = isUserView;
			Columns = new List<ColumnSetting>();
		}

		public string Name { get; private set; }

		public bool IsStartView { get; private set; }

		public bool IsUserView { get; private set; }

		/// <summary>Built into the table, not saved by the user.</summary>
		public bool IsDefault
		{
			get { return !IsUserView; }
		}

		public List<ColumnSetting> Columns { get; private set; }

		/// <summary>A view holding the present state of <paramref name="columns"/>; see <see cref="ColumnSetting(ColumnVM, int?)"/>.</summary>
		public static TableViewSetting CreateSettingFromColumns(string name, int? contrastIndex, List<ColumnVM> columns, bool isStartView, bool isUserView)
		{
			var view = new TableViewSetting(name, isStartView, isUserView);
			view.Columns.AddRange(columns.Select(c => new ColumnSetting(c, contrastIndex)));
			return view;
		}

		internal XElement ToXml()
		{
			return new XElement("TableView", new XAttribute("name", Name ?? string.Empty), new XAttribute("start", IsStartView),
				new XAttribute("user", IsUserView), Columns.Select(c => c.ToXml()));
		}

		internal static TableViewSetting FromXml(XElement element)
		{
			var view = new TableViewSetting((string)element.Attribute("name"), (bool)element.Attribute("start"), (bool)element.Attribute("user"));
			view.Columns.AddRange(element.Elements("Column").Select(ColumnSetting.FromXml));
			return view;
		}

		/// <summary>The views as text, for the settings.</summary>
		internal static string Serialize(IEnumerable<TableViewSetting> views)
		{
			return new XElement("TableViews", views.Select(v => v.ToXml())).ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>The views of <see cref="Serialize"/>; empty for null or empty text.</summary>
		internal static List<TableViewSetting> Deserialize(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new List<TableViewSetting>();
			}
			return XElement.Parse(text).Elements("TableView").Select(FromXml).ToList();
		}
	}
}
