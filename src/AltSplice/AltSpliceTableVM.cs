/*
 * Lists the subrows of one parent row chosen as current, building one RowVM per subrow from the
 * table's ID column. SetTC swaps the parent: the CurrentTC setter caches the parent's FullSubRows,
 * then rows are reloaded, filter and sort are reapplied, the first row is selected and TCChanged
 * is raised. LoadColumns adds an "expressed in at least one condition" column only when every
 * subgroup's expressed column exists for the current contrast. GetDefaultViewSettings builds a
 * single default view whose visible columns, filters and sorts come from the algorithm settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources.ExpressionColor;
using TACResources.Table;
using TACViewerLibrary.TC;


namespace TACViewerLibrary.AltSplice
{
	public class AltSpliceTableVM : ContrastTableVM
	{
		private ParentRowVM _currentTC;

		public ParentRowVM CurrentTC
		{
			get { return _currentTC; }
			// Keeps _currentPJs in step with the current parent; a null parent leaves it null, so
			// LoadRows then returns an empty array. TCID is notified too because it is derived
			// from this value.
			private set
			{
				_currentTC = value;
				_currentPJs = _currentTC?.FullSubRows;
				OnPropertyChanged(nameof(CurrentTC), nameof(TCID));
			}
		}

		public string TCID
		{
			get { return _currentTC?.ID; }
		}

		public object View
		{
			get
			{
				// Created on first access and reused afterwards, with this model as its
				// DataContext.
				if (_view == null)
					_view = new AltSpliceTableView { DataContext = this };
				return _view;
			}
		}

		public const string ALT_SPLICE_TABLE_TYPE = "AltSpliceTableType";

		public event EventHandler TCChanged;

		private IRow[] _currentPJs;
		private object _view;
		private readonly string _eventScoreColKey;
		private readonly string _eventIDColKey;
		private readonly string _eventNameColKey;
		protected readonly TACResult _tacResult;
		/// <summary>
		/// The table type key is the constant joined to the array type with a dot. A tcRow that is
		/// not a ParentRowVM leaves CurrentTC null.
		/// </summary>
		public AltSpliceTableVM(TACResult tacResult, ITableAccessor tableAccessor, RowVM tcRow, 
			ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts)
			: base(ALT_SPLICE_TABLE_TYPE + "." + tacResult.ArrayType, settings, currentContrast, allContrasts)
		{
			_tacResult = tacResult;
			TableAccessor = tableAccessor;
			CurrentTC = tcRow as ParentRowVM;
			
			// The three event column keys are filled through out parameters into readonly fields,
			// which is allowed only inside a constructor.
			tacResult.AlgorithmSetting.GetEventAlgorithmColumnKeys(out _eventNameColKey, out _eventScoreColKey, out _eventIDColKey);
			
		}

		protected override List<ColumnVM> LoadColumns()
		{
			var columns = base.LoadColumns();
			var contrast = CurrentContrast;

			if (columns != null && contrast != null && TableAccessor != null)
			{
				var contrastIndex = contrast.ContrastIndex;
				var subCount = contrast.SubGroupCount;

				// Only contrasts with two or more subgroups qualify; for example, subCount 3 gives
				// the keys group1_expressed_as, group2_expressed_as and group3_expressed_as.
				if (subCount >= 2)
				{
					var isExpressedKeys = new string[subCount];

					for (var i = 0; i < subCount; i++)
					{
						isExpressedKeys[i] = string.Format("group{0}_expressed_as", i + 1);
					}

					if (HasColumns(isExpressedKeys, TableAccessor, contrastIndex))
					{
						columns.Add(new IsExpressedColumnVM(TableAccessor,
							ColumnKeys_Analysis.Expressed.ExpressedInAtleastOne_as, "Expressed in At least One Condition", contrastIndex, false, CopyColumn, AllContrasts, isExpressedKeys));
					}
				}
			}
			return columns;
		}

		private static bool HasColumns(string[] keys, ITableAccessor tableAccessor, int contrastIndex)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				// Stops at the first key missing for this contrast index, so one absent group
				// column means the combined column is not added.
				if (!tableAccessor.HasColumn(new ColumnIdentifier(keys[i], contrastIndex)))
					return false;
			}

			return true;
		}

		public void SetTC(RowVM row)
		{
			if (Disposed)
				return;

			var tc = row as ParentRowVM;
			CurrentTC = tc;
			// Must follow the CurrentTC assignment, because LoadRows reads the _currentPJs that
			// the setter has just replaced.
			_fullCollection = LoadRows();
			UpdateFilterAndSort(false);

			// The first row is selected only when a parent is set and the filtered collection
			// still has rows.
			if (tc != null && Collection.Count > 0)
			{
				Collection.Select(Collection.FirstOrDefault());
				ScrollToSelection();
			}


			// Raised even for a null parent, so listeners can clear what they show.
			TCChanged?.Invoke(this, EventArgs.Empty);
		}


		protected override RowVM[] LoadRows()
		{
			if (_currentPJs == null || _currentPJs.Length == 0)
				return new RowVM[0];

			var idCol = TableAccessor.GetColumn<string>(new ColumnIdentifier(TableAccessor.IDColumnKey));
			var rows = new RowVM[_currentPJs.Length];

			for (var i = 0; i < rows.Length; i++)
			{
				var PJ = _currentPJs[i];
				// Each row keeps the subrow's RowIndex and takes its ID from the ID column at that
				// index.
				rows[i] = new RowVM(idCol.GetValue(PJ.RowIndex), PJ.RowIndex);
			}

			return rows;
		}

		protected override List<TableViewSetting> GetDefaultViewSettings()
		{
			var list = new List<TableViewSetting>();

			var currentContrastIndex = CurrentContrastIndex;
			var defaultView = new TableViewSetting("Alt-Splice (Default)", true, false);
			var hasPValue = _tacResult.HasPValue;

			// Every column gets a setting in AllColumns order; by default only ID and position
			// columns are visible.
			for (int i = 0; i < AllColumns.Count; i++)
			{
				var ic = AllColumns[i];

				var setting = new ColumnSetting();
				setting.ColumnKey = ic.ColumnID.ColumnKey;
				setting.FilterMode = ColumnFilterMode.Equals;
				setting.SortDirection = ColumnSortDirection.None;
				setting.IsVisible = ic.IsIDColumn || ic.ColumnType == TableColumnType.Position;
				setting.ContrastIndex = ic.ColumnID.ContrastIndex;

				var contrastIndex = ic.ColumnID.ContrastIndex;
				// Only columns of the current contrast can be made visible or filtered here, and
				// their ContrastIndex is overwritten with -1 at the end of this branch.
				if (contrastIndex != null && contrastIndex == currentContrastIndex)
				{
					if (ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(ic.ColumnID.ColumnKey) ||
						ic.ColumnID.ColumnKey == _eventNameColKey)
					{
						setting.IsVisible = true;
					}
					else if ((CurrentContrast != null) && 
						CurrentContrast.ContrastType == ContrastType.TwoGroupPairComparison &&
						ColumnKeys_Analysis.SubContrast_SplicingIndex.IsSubContrastSplicingIndexColumn(ic.ColumnID.ColumnKey))
					{
						setting.IsVisible = true;
					}
					else if (ic.ColumnID.ColumnKey == "splice_index_as")
					{
						setting.IsVisible = true;
						// Adds two filters from the same cutoff; for example, a cutoff of 1.5
						// gives "> 1.5" and "< -1.5".
						setting.Filters.Add(_tacResult.AlgorithmSetting.ExonSICutOff.ToString(Utils.EnglishCulture));
						setting.FilterSelectedModes.Add(">");

						
						setting.Filters.Add("-" + _tacResult.AlgorithmSetting.ExonSICutOff.ToString(Utils.EnglishCulture));
						setting.FilterSelectedModes.Add("<");
					}
					else if (hasPValue && ic.ColumnID.ColumnKey == "contrast_pval_as")
					{
						setting.IsVisible = true;
						// The raw p-value is filtered only when FDR is off and the adjusted one
						// only when it is on. Either is sorted ascending only when there is no
						// event-score column.
						if (!_tacResult.AlgorithmSetting.ExonUseFDR)
						{
							setting.Filters.Add(_tacResult.AlgorithmSetting.ExonPCutOff.ToString(Utils.EnglishCulture));
							setting.FilterSelectedModes.Add("<");

							if (!AllColumns.Any(c => c.ColumnID.ColumnKey == _eventScoreColKey))
								setting.SortDirection = ColumnSortDirection.Ascending;
						}
					}
					else if (hasPValue && ic.ColumnID.ColumnKey == "contrast_pval_adj_as")
					{
						setting.IsVisible = true;
						if (_tacResult.AlgorithmSetting.ExonUseFDR)
						{
							setting.Filters.Add(_tacResult.AlgorithmSetting.ExonPFDRCutOff.ToString(Utils.EnglishCulture));
							setting.FilterSelectedModes.Add("<");

							if (!AllColumns.Any(c => c.ColumnID.ColumnKey == _eventScoreColKey))
								setting.SortDirection = ColumnSortDirection.Ascending;
						}
					}
					else if (ic.ColumnID.ColumnKey == ColumnKeys_Analysis.Expressed.ExpressedInAtleastOne_as)
					{
						setting.IsVisible = true;
						setting.Filters.Add("T");
						setting.FilterSelectedModes.Add("Equals");
					}
					else if (ic.ColumnID.ColumnKey == _eventScoreColKey)
					{
						setting.IsVisible = true;

						// MXE scores sort ascending; every other event option sorts descending.
						if (_tacResult.AlgorithmSetting.EventAlgorithmOption == EventAlgorithmOption.MXE)
							setting.SortDirection = ColumnSortDirection.Ascending;
						else
							setting.SortDirection = ColumnSortDirection.Descending;
					}

					setting.ContrastIndex = -1;
				}

				setting.ColumnOrderIndex = i;
				setting.ColumnWidth = ic.DefaultWidth;

				defaultView.Columns.Add(setting);
			}

			list.Add(defaultView);


			return list;
		}

		protected override string GetCommentColumnID(string colName)
		{
			// Appends "_as" to whatever ID the base class produces.
			return base.GetCommentColumnID(colName) + "_as";
		}

		public override CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
		{
			var converter = TCCellBackgroundHelper.GetBackground(column);

			// The helper's converter takes precedence; the base converter is used only when the
			// helper returns null.
			if (converter != null)
				return converter;

			return base.GetCellBackgroundConverter(column);
		}

		protected override void OnDispose()
		{
			base.OnDispose();
		}
	}
}
