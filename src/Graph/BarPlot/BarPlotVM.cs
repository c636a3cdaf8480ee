using TACLibrary.Config;
using TACResources.Table;
using TACViewerLibrary.Graph.LinePlot;

namespace TACViewerLibrary.Graph.BarPlot
{
	/// <summary>
	/// The sample graph drawn as bars instead of lines: the same data, colours and legend as
	/// LinePlotVM, with the value axis always reaching zero.
	/// </summary>
	public class BarPlotVM : LinePlotVM
	{
		public BarPlotVM(string title, bool canRemove, TableVM table, bool transpose, ViewerSetting settings, DefaultGraphOptions options)
			: base(title, canRemove, table, transpose, settings, options)
		{
		}

		public override GraphType GraphType
		{
			get { return GraphType.BarPlot; }
		}

		protected override bool IncludeZero
		{
			get { return true; }
		}
	}
}
