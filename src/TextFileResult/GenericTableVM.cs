/*
 * A table model with no contrast that reads its rows through the accessor it is given. Its only
 * default view, named Default View, shows all columns.
 */
using System.Collections.Generic;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources.Table;

namespace TACViewerLibrary.TextFileResult
{
	public class GenericTableVM : TableVM
	{
		public GenericTableVM(ITableAccessor tableAccessor, string tableType, ViewerSetting settings)
			: base(tableType: tableType, settings: settings, contrast: null)
		{
			TableAccessor = tableAccessor;
		}

		protected override List<TableViewSetting> GetDefaultViewSettings()
		{
			return new List<TableViewSetting>
				   {
					   CreateAllColumnsView("Default View"),
				   };
		}
	}
}
