/*
 * Split result view for text-file analyses. It shows the tc_table as a gene table, the
 * sample_table as a sample table, and a hierarchical clustering plot built from both, all added to
 * the tab collection in the constructor. Each part gets its own sub-config of the settings, and
 * the split mode defaults to columns. OnSave saves the three parts before the base stores the
 * layout. OnDispose releases them before the base disposes the tab collection.
 */
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACPCALibrary;
using TACResources;
using TACViewerLibrary.Graph.ClusteringPlot;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.TextFileResult
{
	public class TextFileResultVM : SplitViewResultVM
	{
		private readonly TACResult _tacResult;
		public GenericTableTabVM GeneTableTab { get; private set; }
		public GenericTableTabVM SampleTableTab { get; private set; }
		public ClusteringPlotVM ClusterPlot { get; private set; }

		public TextFileResultVM(TACResult tacResult, ViewerSetting settings)
			: base("Text File View", settings, defaultSplitOption : SplitOption.SplitCols)
		{
			_tacResult = tacResult;
			GeneTableTab	= new GenericTableTabVM( "Gene Table", _tacResult.TableManager.GetTableAccessor( "tc_table" ), "TextFileTCTable", settings.GetSubConfig( "TextViewGeneTableSubConfig" ) );
			SampleTableTab	= new GenericTableTabVM( "Sample Table", _tacResult.TableManager.GetTableAccessor( "sample_table" ), "TextFileSampleTable", settings.GetSubConfig( "TextViewSampleTableSubConfig" ) );
			TabCollection.AllTabs.Add( GeneTableTab );
			TabCollection.AllTabs.Add( SampleTableTab );

			// The plot takes the two tables, not the tabs, so both tabs must exist first. TabIndex
			// 1 is set on it.
			ClusterPlot = new ClusteringPlotVM( tacResult: tacResult, geneTable: GeneTableTab.Table, sampleTable: SampleTableTab.Table, settings: settings.GetSubConfig( "TextViewClusterPlotSubConfig" ), title: "Hierarchical Clustering" ) { TabIndex = 1 };
			ClusterPlot.Initialize();
			TabCollection.AllTabs.Add( ClusterPlot );
		}

		#region OnSave

		/// <summary>
		/// The null checks let a save after OnDispose skip the parts that were already released.
		/// </summary>
		protected override void OnSave()
		{
			if (GeneTableTab != null)
				GeneTableTab.Save();
			if (SampleTableTab != null)
				SampleTableTab.Save();
			if (ClusterPlot != null)
				ClusterPlot.Save();

			base.OnSave();
		}

		#endregion

		#region OnDispose

		protected override void OnDispose()
		{
			if (ClusterPlot != null)
			{
				ClusterPlot.Dispose();
				ClusterPlot = null;
			}
			if (GeneTableTab != null)
			{
				GeneTableTab.Dispose();
				GeneTableTab = null;
			}
			if (SampleTableTab != null)
			{
				SampleTableTab.Dispose();
				SampleTableTab = null;
			}
			base.OnDispose();
		}

		#endregion
	}
}
