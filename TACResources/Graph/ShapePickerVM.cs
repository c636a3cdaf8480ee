using System;
using System.Linq;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACResources.Graph
{
	/// <summary>
	/// Chooses the table column whose values set the point shapes; "None" (or no column) draws
	/// every point in the graph's default shape. The setting is the column's ID.
	/// </summary>
	public class ShapePickerVM : DisposableVM
	{
		private const string None = "None";
		private readonly TableVM _table;
		private readonly string _defaultColumn;
		private ColumnVM _shapeColumn;
		private Func<RowVM, bool> _isRowValid;

		public ShapePickerVM(TableVM table, string defaultColumn)
		{
			_table = table;
			_defaultColumn = defaultColumn;
		}

		public event EventHandler ShapeColumnChanged;

		/// <summary>
		/// Rows failing this test keep the default shape and take no shape of their own.
		/// </summary>
		public Func<RowVM, bool> IsRowValid
		{
			set
			{
				_isRowValid = value;
				UpdateManager();
			}
		}

		public ColumnVM ShapeColumn
		{
			get { return _shapeColumn; }
			set
			{
				if (_shapeColumn == value)
					return;
				_shapeColumn = value;
				OnPropertyChanged();
				UpdateManager();
				ShapeColumnChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Null while no column is chosen.
		/// </summary>
		public ShapeManagerVM ShapeManager { get; private set; }

		/// <summary>
		/// Chooses the saved column, or the default column when nothing is saved.
		/// </summary>
		public void Initialize(string savedSetting)
		{
			string id = string.IsNullOrEmpty(savedSetting) ? _defaultColumn : savedSetting;
			ShapeColumn = id == null || id == None ? null : _table.AllColumns.FirstOrDefault(c => c.ColumnID.ID == id);
		}

		public string GetSetting()
		{
			return _shapeColumn == null ? None : _shapeColumn.ColumnID.ID;
		}

		private void UpdateManager()
		{
			ShapeManager = _shapeColumn == null ? null : new ShapeManagerVM(_shapeColumn, _isRowValid);
			OnPropertyChanged(nameof(ShapeManager));
		}
	}
}
