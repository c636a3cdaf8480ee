/*
 * A result tab that wraps one GenericTableVM for a given accessor and table type. The table is
 * built and initialized in the constructor, so it is ready as soon as the tab exists.
 */
using System.Windows;
using System.Windows.Controls;
using TACLibrary.Config;
using TACLibrary.Table;
using TACPCALibrary;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.TextFileResult
{
	public class GenericTableTabVM : ResultTabVM
	{
		public GenericTableVM Table { get; private set; }

		public GenericTableTabVM(string title, ITableAccessor tableAccessor, string tableType, ViewerSetting settings)
			: base(title)
		{
			Table = new GenericTableVM(tableAccessor : tableAccessor, tableType : tableType, settings : settings);
			Table.Initialize();
		}

		protected override FrameworkElement CreateNewView()
		{
			return new GenericTableTabView();
		}
	}
}
