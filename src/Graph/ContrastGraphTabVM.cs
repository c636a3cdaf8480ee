/*
 * Base for graph tabs whose X and Y columns follow the table's current contrast. It keeps column
 * keys rather than columns and resolves them against the table's columns for the current contrast
 * index. Each time the table raises CurrentContrastChanged, Initialize runs again: the columns are
 * reloaded first, then the base initialization runs. Disposal detaches that handler.
 */
using System.Linq;

using TACLibrary.Config;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph
{
	public abstract class ContrastGraphTabVM : GraphTabVM
	{
		protected string _colKeyX;
		protected string _colKeyY;

		public ContrastGraphTabVM(string tabName, TableVM table, string colKeyX, string colKeyY, ShapePickerVM shapePicker, ColorPickerVM colorPicker, ViewerSetting settings, DefaultGraphOptions graphOptions)
			: base(tabName, table, null, null, shapePicker, colorPicker, settings, graphOptions)
		{
			this._colKeyX = colKeyX;
			this._colKeyY = colKeyY;
			table.CurrentContrastChanged += Table_CurrentContrastChanged;
		}

		public ContrastVM CurrentContrast
		{
			get
			{
				if (this.Table == null)
					return null;
				return this.Table.CurrentContrast;
			}
		}

		public override void Initialize()
		{
			if (this.Disposed)
				return;

			this.LoadColumnXAndY();

			base.Initialize();
		}

		protected virtual void LoadColumnXAndY()
		{
			if (this.CurrentContrast == null)
			{
				// With no table or no current contrast, both axes are cleared.
				this.ColumnX = null;
				this.ColumnY = null;
				return;
			}

			// A null key leaves that axis as it was. Example: key "A" with contrast index 2 picks
			// the first column whose key is "A" and whose contrast index is 2, or null if there is
			// none.
			if (this._colKeyX != null)
			{
				this.ColumnX = this.Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == this._colKeyX && c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex);
			}
			if (this._colKeyY != null)
			{
				this.ColumnY = this.Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == this._colKeyY && c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex);
			}
		}

		private void Table_CurrentContrastChanged(object sender, System.EventArgs e)
		{
			this.Initialize();
		}

		protected override void OnDispose()
		{
			if (this.Table != null)
			{
				this.Table.CurrentContrastChanged -= Table_CurrentContrastChanged;
			}
			base.OnDispose();
		}
	}
}
