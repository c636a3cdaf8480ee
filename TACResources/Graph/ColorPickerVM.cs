using System;
using System.Linq;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACResources.Graph
{
	/// <summary>
	/// Chooses the table column that colours the points; "None" (or no column) leaves the graph's
	/// own colours. The setting is "columnID|colour scale settings", or "None".
	/// </summary>
	public class ColorPickerVM : DisposableVM
	{
		private const string None = "None";
		private const char Separator = '|';
		private readonly TableVM _table;
		private readonly string _defaultColumn;
		private ColumnVM _colorColumn;
		private Func<RowVM, bool> _isRowValid;

		public ColorPickerVM(TableVM table, string defaultColumn = None)
		{
			_table = table;
			_defaultColumn = defaultColumn;
		}

		/// <summary>
		/// Raised when the column or its colours change.
		/// </summary>
		public event EventHandler ColorPropertyChanged;

		/// <summary>
		/// Rows failing this test are grey and do not count towards the colour range.
		/// </summary>
		public Func<RowVM, bool> IsRowValid
		{
			set
			{
				_isRowValid = value;
				// The same column keeps its configured colours.
				UpdateManager(ColorManager?.ColorScale?.GetSettingString());
			}
		}

		public ColumnVM ColorColumn
		{
			get { return _colorColumn; }
			set
			{
				if (_colorColumn == value)
					return;
				_colorColumn = value;
				OnPropertyChanged();
				UpdateManager(null);
			}
		}

		/// <summary>
		/// Null while no column is chosen.
		/// </summary>
		public ColorManagerVM ColorManager { get; private set; }

		/// <summary>
		/// Chooses the saved column and colours, or the default column when nothing is saved.
		/// </summary>
		public void Initialize(string savedSettings)
		{
			string setting = string.IsNullOrEmpty(savedSettings) ? _defaultColumn : savedSettings;
			int split = setting == null ? -1 : setting.IndexOf(Separator);
			string id = split < 0 ? setting : setting.Substring(0, split);
			ColorColumn = id == null || id == None ? null : _table.AllColumns.FirstOrDefault(c => c.ColumnID.ID == id);
			if (split >= 0 && ColorManager?.ColorScale != null)
				ColorManager.ColorScale.ApplySettings(setting.Substring(split + 1));
		}

		public string GetSettings()
		{
			if (_colorColumn == null)
				return None;
			var scale = ColorManager?.ColorScale;
			return scale == null ? _colorColumn.ColumnID.ID : _colorColumn.ColumnID.ID + Separator + scale.GetSettingString();
		}

		/// <summary>
		/// Builds the manager for the current column, applying the given scale settings if any.
		/// </summary>
		private void UpdateManager(string scaleSettings)
		{
			if (ColorManager?.ColorScale != null)
				ColorManager.ColorScale.ColorScaleChanged -= RaiseColorPropertyChanged;
			ColorManager = _colorColumn == null ? null :
				new ColorManagerVM(_colorColumn, _table.FullCollection, _isRowValid);
			if (ColorManager?.ColorScale != null)
			{
				ColorManager.ColorScale.ApplySettings(scaleSettings);
				ColorManager.ColorScale.ColorScaleChanged += RaiseColorPropertyChanged;
			}
			OnPropertyChanged(nameof(ColorManager));
			RaiseColorPropertyChanged();
		}

		private void RaiseColorPropertyChanged()
		{
			ColorPropertyChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnDispose()
		{
			if (ColorManager?.ColorScale != null)
				ColorManager.ColorScale.ColorScaleChanged -= RaiseColorPropertyChanged;
			base.OnDispose();
		}
	}
}
