/*
 * Defers a tab's Update until the tab is active. NeedUpdate marks the tab dirty and runs Update at
 * once only if the tab is active. OnIsActiveChanged runs a pending Update when the tab becomes
 * active, before the base handler runs.
 */
using TACLibrary.Config;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph
{
	public abstract class OnDemandGraphTabVM : GraphTabVM
	{
		private bool _needUpdate = false;

		protected abstract void Update();

		public OnDemandGraphTabVM(string tabName, TableVM table, ColumnVM colX, ColumnVM colY, ShapePickerVM shapePicker, ColorPickerVM colorPicker,
			ViewerSetting settings, DefaultGraphOptions defaultOptions)
			: base(tabName, table, colX, colY, shapePicker, colorPicker, settings, defaultOptions)
		{
		}

		protected void NeedUpdate()
		{
			this._needUpdate = true;

			if (this.IsActive)
			{
				this.Update();
				// The flag is cleared only after Update returns, so if Update throws, the tab
				// stays dirty for its next activation.
				this._needUpdate = false;
			}
		}

		protected override void OnIsActiveChanged()
		{
			if (this.IsActive && this._needUpdate)
			{
				this.Update();
				this._needUpdate = false;
			}
			base.OnIsActiveChanged();
		}
	}
}
