using System.Collections.Generic;
using System.Linq;
using TACResources.ViewModels;

namespace TACResources.Table
{
	/// <summary>
	/// A row of a table, known by its index in the table accessor.
	/// </summary>
	public interface IRow
	{
		int RowIndex { get; }
	}

	/// <summary>
	/// A row of a sub-table (a pj_table row under its tc_table row).
	/// </summary>
	public class SubRow : IRow
	{
		public SubRow(int rowIndex)
		{
			RowIndex = rowIndex;
		}

		public int RowIndex { get; private set; }
	}

	/// <summary>
	/// A row shown in a table: its ID, its row index in the accessor, and its selection and filter state.
	/// </summary>
	public class RowVM : BaseVM, IRow
	{
		private bool _isSelected;
		private bool _passedFilter = true;
		private bool _isBolded;

		public RowVM(string id, int rowIndex)
		{
			ID = id;
			RowIndex = rowIndex;
		}

		public string ID { get; private set; }

		public int RowIndex { get; private set; }

		/// <summary>Set through <see cref="RowCollection"/>, which keeps the selection.</summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			internal set { SetField(ref _isSelected, value); }
		}

		/// <summary>Whether the row passes the column filters of its table.</summary>
		public bool PassedFilter
		{
			get { return _passedFilter; }
			set { SetField(ref _passedFilter, value); }
		}

		/// <summary>Shows the row in bold type.</summary>
		public bool IsBolded
		{
			get { return _isBolded; }
			set { SetField(ref _isBolded, value); }
		}

		/// <summary>A new unselected row with the same ID, index (and sub-rows), for another table.</summary>
		public virtual RowVM ShallowClone()
		{
			return new RowVM(ID, RowIndex) { PassedFilter = PassedFilter };
		}
	}

	/// <summary>
	/// A row with sub-rows: a tc_table row with its pj_table rows.
	/// </summary>
	public class ParentRowVM : RowVM
	{
		private IEnumerable<IRow> _filteredSubRows;

		public ParentRowVM(string id, int rowIndex, IRow[] subRows)
			: base(id, rowIndex)
		{
			FullSubRows = subRows;
		}

		public IRow[] FullSubRows { get; private set; }

		/// <summary>The sub-rows that pass the filters of the sub-row columns.</summary>
		public IEnumerable<IRow> FilteredSubRows
		{
			get { return _filteredSubRows ?? FullSubRows; }
			internal set { _filteredSubRows = value == null ? null : value.ToArray(); }
		}

		public override RowVM ShallowClone()
		{
			return new ParentRowVM(ID, RowIndex, FullSubRows) { PassedFilter = PassedFilter, FilteredSubRows = _filteredSubRows };
		}
	}
}
