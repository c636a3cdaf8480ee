using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TACLibrary.Table;
using TACResources.Controls;
using TACResources.ViewModels;

namespace TACResources.Table
{
	/// <summary>
	/// A column of a table: a column of the table accessor with its view state (visibility, order, width,
	/// sort, filters) and the retrievers that read its values for a row.
	/// </summary>
	public class ColumnVM : BaseVM
	{
		#region Members
		protected readonly ITableAccessor _table;
		protected readonly bool _inverse;
		private readonly Action<ColumnVM, bool> _onCopyColumn;
		private string _columnName;
		private bool _isVisible = true;
		private int _columnOrderIndex;
		private double _columnWidth = double.NaN;
		private ColumnSortDirection _sortDirection;
		private int _refreshFlag;
		#endregion

		/// <param name="filterName">The name the column shows.</param>
		/// <param name="onCopyColumn">Copies the column's values; the flag limits the copy to the selected rows.</param>
		/// <param name="inverse">Read the column for the reversed comparison.</param>
		public ColumnVM(ITableAccessor tableAccessor, ColumnInfo columnInfo, string filterName, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts, bool inverse = false)
		{
			_table = tableAccessor;
			ColumnInfo = columnInfo;
			_columnName = filterName ?? columnInfo.ColumnName;
			_onCopyColumn = onCopyColumn;
			_inverse = inverse;
			Filters = new ObservableCollection<FilterVM>();
			Filterable = true;
		}

		#region Properties
		public ColumnInfo ColumnInfo { get; private set; }

		public ColumnIdentifier ColumnID
		{
			get { return ColumnInfo.ColumnID; }
		}

		public string ColumnName
		{
			get { return _columnName; }
			set { SetField(ref _columnName, value); }
		}

		public TableColumnType ColumnType
		{
			get { return ColumnInfo.ColumnType; }
		}

		public TableValueType ValueType
		{
			get { return ColumnInfo.ValueType; }
		}

		public virtual bool IsIDColumn
		{
			get { return _table != null && ColumnID.ColumnKey == _table.IDColumnKey && !ColumnID.ContrastIndex.HasValue; }
		}

		/// <summary>The column belongs to the sub-rows (pj_table) of the table's rows.</summary>
		public virtual bool IsSubRowColumn
		{
			get { return false; }
		}

		public bool IsNumericColumn
		{
			get { return ValueType == TableValueType.Number; }
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set { SetField(ref _isVisible, value); }
		}

		public int ColumnOrderIndex
		{
			get { return _columnOrderIndex; }
			set { SetField(ref _columnOrderIndex, value); }
		}

		/// <summary>The width of the column; <see cref="DefaultWidth"/> until it is set.</summary>
		public double ColumnWidth
		{
			get { return double.IsNaN(_columnWidth) ? DefaultWidth : _columnWidth; }
			set { SetField(ref _columnWidth, value); }
		}

		public double DefaultWidth
		{
			get { return IsIDColumn ? 150.0 : IsNumericColumn ? 90.0 : 120.0; }
		}

		public ColumnSortDirection SortDirection
		{
			get { return _sortDirection; }
			set { SetField(ref _sortDirection, value); }
		}

		public ColumnFilterMode FilterMode { get; internal set; }

		public IList<FilterVM> Filters { get; private set; }

		/// <summary>Whether the user may filter the column.</summary>
		public bool Filterable { get; set; }

		/// <summary>Index of the header colour (0 for table columns, 1 for sub-row columns).</summary>
		public int ColorIndex { get; set; }

		/// <summary>Raised to make the cells read their values again.</summary>
		public int RefreshFlag
		{
			get { return _refreshFlag; }
			set { SetField(ref _refreshFlag, value); }
		}

		/// <summary>Whether the column sorts the table.</summary>
		internal bool Sorted
		{
			get { return _sortDirection == ColumnSortDirection.Ascending || _sortDirection == ColumnSortDirection.Descending; }
		}
		#endregion

		#region Values
		/// <summary>The accessor column the values are read from; empty when the column has no table.</summary>
		protected virtual ITableColumn<T> GetTableColumn<T>()
		{
			ITableColumn<T> column = _table == null ? null : _table.TryGetColumn<T>(ColumnID, _inverse);
			return column ?? new EmptyTableColumn<T>(ColumnInfo);
		}

		protected virtual ColumnStringConverter GetConverter(bool includeAllPrecision)
		{
			return new ColumnStringConverter(includeAllPrecision);
		}

		/// <summary>The display text of the cells.</summary>
		public virtual IValueRetriever<string> GetStringValueRetriever(bool includeAllPrecision = false)
		{
			var converter = GetConverter(includeAllPrecision);
			var custom = GetCustomValueRetriever();
			if (custom != null)
			{
				return new ConvertingRetriever<ICustomColumnValue, string>(custom, v => v.ToString());
			}
			switch (ValueType)
			{
				case TableValueType.Boolean:
					return new ConvertingRetriever<bool, string>(new ValueRetriever<bool>(GetTableColumn<bool>()), v => converter.ConvertToString(v));
				case TableValueType.Number:
					if (ColumnType == TableColumnType.Position)
					{
						return new ConvertingRetriever<long, string>(new ValueRetriever<long>(GetTableColumn<long>()), v => converter.ConvertToString(v));
					}
					return new ConvertingRetriever<float, string>(new ValueRetriever<float>(GetTableColumn<float>()), v => converter.ConvertToString(v));
				default:
					return new ValueRetriever<string>(GetTableColumn<string>());
			}
		}

		public virtual IValueRetriever<float> GetFloatValueRetriever()
		{
			return new ValueRetriever<float>(GetTableColumn<float>());
		}

		public virtual IValueRetriever<double> GetDoubleValueRetriever()
		{
			return new ValueRetriever<double>(GetTableColumn<double>());
		}

		public virtual IValueRetriever<int> GetIntValueRetriever()
		{
			return new ValueRetriever<int>(GetTableColumn<int>());
		}

		public virtual IValueRetriever<long> GetLongValueRetriever()
		{
			return new ValueRetriever<long>(GetTableColumn<long>());
		}

		public virtual IValueRetriever<bool> GetBoolValueRetriever()
		{
			return new ValueRetriever<bool>(GetTableColumn<bool>());
		}

		/// <summary>Values of a column that is not read from a table; null for table columns.</summary>
		public virtual IValueRetriever<ICustomColumnValue> GetCustomValueRetriever()
		{
			return null;
		}

		/// <summary>The values the column sorts and filters by: custom values, yes/no, numbers or text.</summary>
		internal IValueRetriever<IComparable> GetComparableRetriever()
		{
			var custom = GetCustomValueRetriever();
			if (custom != null)
			{
				return new ConvertingRetriever<ICustomColumnValue, IComparable>(custom, v => v as IComparable);
			}
			switch (ValueType)
			{
				case TableValueType.Boolean:
					return new ConvertingRetriever<bool, IComparable>(GetBoolValueRetriever(), v => v);
				case TableValueType.Number:
					if (ColumnType == TableColumnType.Position)
					{
						return new ConvertingRetriever<long, IComparable>(GetLongValueRetriever(), v => v);
					}
					return new ConvertingRetriever<float, IComparable>(GetFloatValueRetriever(), v => v);
				default:
					return new ConvertingRetriever<string, IComparable>(GetStringValueRetriever(), v => v);
			}
		}
		#endregion

		#region View
		/// <summary>The cell of a row: its text, refreshed with <see cref="RefreshFlag"/>, on the table's background for the column.</summary>
		public virtual FrameworkElementFactory GetCellFactory(TableVM table)
		{
			var factory = new FrameworkElementFactory(typeof(TextBlock));
			var text = new MultiBinding { Converter = new RefreshableRowConverter<string>(GetStringValueRetriever()) };
			text.Bindings.Add(new Binding { Mode = BindingMode.OneTime });
			text.Bindings.Add(new Binding(nameof(RefreshFlag)) { Mode = BindingMode.OneWay, Source = this });
			factory.SetBinding(TextBlock.TextProperty, text);
			factory.SetBinding(TextBlock.FontWeightProperty, new Binding(nameof(RowVM.IsBolded)) { Converter = BoldConverter.Instance });
			factory.SetValue(TextBlock.PaddingProperty, new Thickness(2, 0, 2, 0));
			if (IsNumericColumn)
			{
				factory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
			}
			var background = table == null ? null : table.GetCellBackgroundConverter(this);
			if (background != null)
			{
				factory.SetBinding(TextBlock.BackgroundProperty, new Binding { Mode = BindingMode.OneTime, Converter = background });
			}
			return factory;
		}

		/// <summary>Copies the values of the column, of the selected rows only when <paramref name="selectedOnly"/>.</summary>
		internal void Copy(bool selectedOnly)
		{
			_onCopyColumn?.Invoke(this, selectedOnly);
		}
		#endregion
	}

	/// <summary>
	/// A column of the sub-rows (pj_table) shown in the parent table: a parent row shows the values of its
	/// filtered sub-rows.
	/// </summary>
	public class SubRowColumnVM : ColumnVM
	{
		public SubRowColumnVM(ITableAccessor tableAccessor, ColumnInfo columnInfo, string filterName, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts, bool inverse = false)
			: base(tableAccessor, columnInfo, filterName, onCopyColumn, contrasts, inverse)
		{
		}

		public override bool IsSubRowColumn
		{
			get { return true; }
		}

		/// <summary>The display text of a sub-row.</summary>
		public IValueRetriever<string> GetStringSubRowRetriever(bool includeAllPrecision)
		{
			return base.GetStringValueRetriever(includeAllPrecision);
		}

		/// <summary>For a parent row, the distinct texts of its filtered sub-rows joined by "; ".</summary>
		public override IValueRetriever<string> GetStringValueRetriever(bool includeAllPrecision = false)
		{
			return new ParentRowRetriever<string>(base.GetStringValueRetriever(includeAllPrecision), true);
		}

		public override IValueRetriever<float> GetFloatValueRetriever()
		{
			return new ParentRowRetriever<float>(base.GetFloatValueRetriever(), false);
		}

		public override IValueRetriever<long> GetLongValueRetriever()
		{
			return new ParentRowRetriever<long>(base.GetLongValueRetriever(), false);
		}

		public override IValueRetriever<bool> GetBoolValueRetriever()
		{
			return new ParentRowRetriever<bool>(base.GetBoolValueRetriever(), false);
		}
	}

	/// <summary>
	/// The ID column of a table.
	/// </summary>
	public class IDColumnVM : ColumnVM
	{
		public IDColumnVM(TableVM table, ITableAccessor accessor, ColumnInfo idColumn, Action<ColumnVM, bool> copyColumn, List<ContrastVM> contrasts)
			: base(accessor, idColumn, idColumn.ColumnName, copyColumn, contrasts)
		{
		}

		public override bool IsIDColumn
		{
			get { return true; }
		}
	}
}
