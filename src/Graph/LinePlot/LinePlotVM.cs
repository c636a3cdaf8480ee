using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph.LinePlot
{
	/// <summary>
	/// A line graph of chosen numeric columns of the sample table. Normally each sample (row) is a
	/// line across the columns; transposed, each column is a line across the samples. Lines (or,
	/// transposed, points) are coloured by the value of the ColorBy column, and clicking a point
	/// selects its sample.
	/// </summary>
	public class LinePlotVM : GraphTabVM
	{
		private const string ColorBySettingKey = "LinePlot_ColorBy";

		private ColumnVM[] _columns = new ColumnVM[0];
		private ColumnVM _colorByColumn;
		private bool _transpose;
		private LineVM[] _lines;
		private List<string> _xLabels;
		private LinePlotColorLegend _colorLegend;
		private RowVM[] _rows = new RowVM[0];

		public LinePlotVM(string title, bool canRemove, TableVM table, bool transpose, ViewerSetting settings, DefaultGraphOptions options)
			: base(title, table, null, null, null, null, settings, options)
		{
			CanRemove = canRemove;
			GraphTitle = title;
			_transpose = transpose;
			RemoveCommand = new GenericCommand(RemoveTab);

			// String and enum columns group samples by colour, and so do the pass/fail threshold
			// columns, the default colour of a built-in graph (see SampleResultVM).
			ColorByColumns = Table.AllColumns
				.Where(c => c.ValueType == TACLibrary.Table.TableValueType.String || c.ValueType == TACLibrary.Table.TableValueType.Enum
					|| c.ValueType == TACLibrary.Table.TableValueType.Boolean)
				.OrderBy(c => c.ColumnOrderIndex)
				.ToList();
			var colorBy = Settings.Get<string>(ColorBySettingKey, null);
			_colorByColumn = colorBy == null ? null : ColorByColumns.FirstOrDefault(c => c.ColumnID.ID == colorBy);
		}

		/// <summary>
		/// The settings key of a graph: the name of its sub-config and of its global transpose
		/// option.
		/// </summary>
		public static string GetSettingKey(string title)
		{
			return "SampleViewLineGraphSubConfig." + title;
		}

		#region Properties

		public override GraphType GraphType
		{
			get { return GraphType.LinePlot; }
		}

		public override bool HasRangeX { get { return false; } }
		public override bool HasRangeY { get { return true; } }
		public override bool HasColX { get { return false; } }
		public override bool HasColY { get { return false; } }
		public override bool IsColXNumeric { get { return false; } }
		public override bool IsColYNumeric { get { return false; } }

		/// <summary>
		/// The numeric columns plotted, in order.
		/// </summary>
		public IEnumerable<ColumnVM> Columns
		{
			get { return _columns; }
		}

		public List<ColumnVM> ColorByColumns { get; private set; }

		/// <summary>
		/// The column whose values group the samples by colour; null colours each line apart.
		/// </summary>
		public ColumnVM ColorByColumn
		{
			get { return _colorByColumn; }
			set
			{
				if (_colorByColumn == value)
					return;
				_colorByColumn = value;
				OnPropertyChanged("ColorByColumn");
				LoadLines();
			}
		}

		/// <summary>
		/// True when each column is a line across the samples instead of each sample a line across
		/// the columns.
		/// </summary>
		public bool Transpose
		{
			get { return _transpose; }
			set
			{
				if (_transpose == value)
					return;
				_transpose = value;
				OnPropertyChanged("Transpose");
				LoadLines();
			}
		}

		public LineVM[] Lines
		{
			get { return _lines; }
			private set { SetField(ref _lines, value, "Lines"); }
		}

		/// <summary>
		/// The label of each x position: column names, or sample IDs when transposed.
		/// </summary>
		public List<string> XLabels
		{
			get { return _xLabels; }
			private set { SetField(ref _xLabels, value, "XLabels"); }
		}

		public LinePlotColorLegend ColorLegend
		{
			get { return _colorLegend; }
			private set { SetField(ref _colorLegend, value, "ColorLegend"); }
		}

		/// <summary>
		/// Closes a user-made graph (raises OnRemoved).
		/// </summary>
		public ICommand RemoveCommand { get; private set; }

		#endregion

		#region Public Methods

		public void SetColumns(ColumnVM[] columns)
		{
			_columns = columns ?? new ColumnVM[0];
			Initialize();
		}

		public override void Initialize()
		{
			LoadLines();
			base.Initialize();
		}

		/// <summary>
		/// The sample (row) a point belongs to.
		/// </summary>
		private RowVM GetRow(LineDataVM point)
		{
			int index = _transpose ? point.Index : point.Line.Index;
			return index >= 0 && index < _rows.Length ? _rows[index] : null;
		}

		public bool IsSelected(LineDataVM point)
		{
			var row = GetRow(point);
			return row != null && row.IsSelected;
		}

		public void OnPointClicked(LineDataVM point)
		{
			var row = point == null ? null : GetRow(point);
			if (row == null || Table == null)
				return;
			Table.SelectRowWithModifiers(row);
			Table.ScrollToSelection();
		}

		#endregion

		#region Data

		/// <summary>
		/// Builds the lines from the table's rows in their current order; rows the filter hides
		/// follow, marked FilteredOut, unless only filtered rows are shown.
		/// </summary>
		protected void LoadLines()
		{
			if (Table == null)
				return;
			var shown = Table.Collection.ToList();
			if (!ShowFilteredOnly)
			{
				var shownSet = new HashSet<RowVM>(shown);
				shown.AddRange(Table.FullCollection.Where(r => !shownSet.Contains(r)));
			}
			var filteredIn = new HashSet<RowVM>(Table.Collection);
			_rows = shown.ToArray();

			var retrievers = _columns.Select(c => c.GetFloatValueRetriever()).ToArray();
			var groupNames = GetColorGroups(_rows);
			var groupIndices = groupNames?.Distinct().Select((name, i) => new { name, i }).ToDictionary(g => g.name, g => g.i);
			var legend = new LinePlotColorLegend();
			var lines = new List<LineVM>();

			int lineCount = _transpose ? _columns.Length : _rows.Length;
			int pointCount = _transpose ? _rows.Length : _columns.Length;
			for (int l = 0; l < lineCount; l++)
			{
				var line = new LineVM(l)
				{
					Name = _transpose ? _columns[l].ColumnName : _rows[l].ID,
					FilteredOut = !_transpose && !filteredIn.Contains(_rows[l]),
					Data = new LineDataVM[pointCount]
				};
				for (int p = 0; p < pointCount; p++)
				{
					var row = _rows[_transpose ? p : l];
					float value;
					if (!retrievers[_transpose ? l : p].TryGetValue(row, out value))
						value = float.NaN;
					line.Data[p] = new LineDataVM { Line = line, Value = value, Index = p, Name = _transpose ? row.ID : _columns[p].ColumnName };
				}

				if (_transpose || groupNames == null)
				{
					line.Color = ResourceUtils.IndexToColor2(l);
					var group = new LinePlotColorGroup(line.Name, line.Color);
					group.Lines.Add(line);
					legend.Groups.Add(group);
				}
				else
				{
					line.Color = ResourceUtils.IndexToColor2(groupIndices[groupNames[l]]);
				}
				if (_transpose && groupNames != null)
					line.DataColor = _rows.Select((r, i) => ResourceUtils.IndexToColor2(groupIndices[groupNames[i]])).ToArray();
				lines.Add(line);
			}

			// Grouped by colour: one legend entry per value, listing its lines (or, transposed,
			// counting the samples whose points take its colour).
			if (groupNames != null)
			{
				foreach (var g in groupIndices)
				{
					var group = new LinePlotColorGroup(g.Key, ResourceUtils.IndexToColor2(g.Value));
					if (!_transpose)
						group.Lines.AddRange(lines.Where((line, i) => groupNames[i] == g.Key));
					else
						group.PointCount = groupNames.Count(name => name == g.Key);
					legend.Groups.Add(group);
				}
			}

			XLabels = _transpose ? _rows.Select(r => r.ID).ToList() : _columns.Select(c => c.ColumnName).ToList();
			ColorLegend = legend;
			Lines = lines.ToArray();
		}

		/// <summary>
		/// The ColorBy value of each row (empty when missing), or null without a ColorBy column.
		/// </summary>
		private string[] GetColorGroups(RowVM[] rows)
		{
			if (_colorByColumn == null)
				return null;
			var retriever = _colorByColumn.GetStringValueRetriever(false);
			return rows.Select(r =>
			{
				string value;
				return retriever.TryGetValue(r, out value) && value != null ? value : string.Empty;
			}).ToArray();
		}

		/// <summary>
		/// The span of all values, padded by 2.5% each side and rounded to nice ticks.
		/// </summary>
		protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
		{
			rangeX = GraphRange.Default;
			var values = (Lines ?? new LineVM[0]).SelectMany(l => l.Data).Select(d => d.Value)
				.Where(v => !float.IsNaN(v) && !float.IsInfinity(v)).ToList();
			if (values.Count == 0)
			{
				rangeY = GraphRange.Default;
				return;
			}
			double min = values.Min();
			double max = values.Max();
			if (IncludeZero)
			{
				min = Math.Min(0, min);
				max = Math.Max(0, max);
			}
			double buffer = (max - min) * 0.025;
			rangeY = max > min ? new GraphRange(min - buffer, max + buffer) : new GraphRange(min - 1, max + 1);
			rangeY = GraphHelper.RoundToNiceRange(rangeY, NumOfTicksY);
		}

		/// <summary>
		/// Whether the value axis always reaches zero (bars grow from it).
		/// </summary>
		protected virtual bool IncludeZero
		{
			get { return false; }
		}

		protected override void OnTableCollectionChanged(bool sortOnly)
		{
			LoadLines();
			base.OnTableCollectionChanged(sortOnly);
		}

		#endregion

		protected override FrameworkElement CreateNewView()
		{
			return new LinePlotView();
		}

		protected override void OnSave()
		{
			Settings.Set<string>(ColorBySettingKey, _colorByColumn == null ? null : _colorByColumn.ColumnID.ID);
			ConfigService.Instance.SetConfigValue(GetSettingKey(Title), Transpose);
			base.OnSave();
		}
	}
}
