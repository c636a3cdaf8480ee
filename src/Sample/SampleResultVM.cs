/*
 * Builds the sample QC split view from a TACResult. The sample table tab comes first and is the
 * source table for every graph. Optional tabs are added only when their result parts or readers
 * exist. Line and bar plots come from two places: plots declared in the result's config, which
 * cannot be removed, and user-made graphs read from the "SampleViewCustomGraphs" setting. OnSave
 * writes the removable graphs back under that same key, so they are rebuilt on the next open. The
 * table's view events and the plots' remove events are wired here and detached in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACResources.Table;

namespace TACViewerLibrary.Sample
{
	public class SampleResultVM : SplitViewResultVM
	{
		private readonly TACResult _tacResult;

		public Summary.AnalysisSummaryTabVM SummaryTab { get; private set; }
		public SampleTableTabVM SampleTableTab { get; private set; }
		public Graph.BoxPlot.SignalBoxPlotVM SignalBoxPlot { get; private set; }
		public Graph.EGACluster.EGAClusterPlotVM EGAClusterPlot { get; private set; }
		public Graph.DistanceMatrixPlot.DistanceMatrixPlotVM DistanceMatrixPlot { get; private set; }
		public Graph.PCA.PCAPlotVM PCAPlot { get; private set; }
		/// <summary>
		/// Holds both line and bar plots, prebuilt and user-made, and also serves as the lookup for
		/// duplicate line-plot titles and for view-name matching. It is set to null on dispose.
		/// </summary>
		private List<Graph.LinePlot.LinePlotVM> _dynamicPlots = new List<Graph.LinePlot.LinePlotVM>();


		public SampleResultVM(TACResult tacResult, TACLibrary.Threshold.SampleThresholdTable thresholdTable, ViewerSetting settings)
			: base("Sample QC View", settings, TACResources.ViewModels.SplitOption.Horizontal)
		{
			this._tacResult = tacResult;

			// Sample Table
			this.SampleTableTab = new SampleTableTabVM(tacResult, thresholdTable, settings) { TabIndex = 0 };
			// Applying a default view named "<title> View" activates the matching prebuilt plot;
			// see OnSampleTableViewApplied.
			this.SampleTableTab.Table.TableViewApplied += OnSampleTableViewApplied;
			// A factory method is registered here rather than a button instance.
			this.SampleTableTab.Table.CustomButtons.Add(this.CreateCustomLinePlotButton);
			this.TabCollection.AllTabs.Add(this.SampleTableTab);

			// Summary tab
			if (tacResult.AnalysisType == AnalysisType.GroupWise_2Factors ||
				tacResult.AnalysisType == AnalysisType.GroupWise_3Factors)
			{
				// Only the two grouping analysis types change the view title. Template gets a
				// summary tab with the default title, and every other type gets no summary tab.
				this.Title = "Exploratory Grouping Analysis";
				this.SummaryTab = new Summary.AnalysisSummaryTabVM(this._tacResult);
			}
			else if (tacResult.AnalysisType == AnalysisType.Template)
			{
				this.SummaryTab = new Summary.AnalysisSummaryTabVM(this._tacResult);
			}
			if (this.SummaryTab != null)
			{
				this.TabCollection.AllTabs.Add(this.SummaryTab);
			}



			// EGAClusterPlot
			if (tacResult.PartExists("cluster_coord.txt"))
			{
				this.EGAClusterPlot = new Graph.EGACluster.EGAClusterPlotVM(this.SampleTableTab.Table, tacResult, settings.GetSubConfig("EGAClusterSubConfig")) { TabIndex = 1 };
				this.EGAClusterPlot.Initialize();
				this.TabCollection.AllTabs.Add(this.EGAClusterPlot);
			}

			// DistanceMatrixPlot
			if (tacResult.PartExists("cluster_distance_matrix.txt"))
			{
				DistanceMatrixPlot = new Graph.DistanceMatrixPlot.DistanceMatrixPlotVM(tacResult, this.SampleTableTab.Table, settings.GetSubConfig("DistanceMatrixSubConfig"), "Distance Matrix") { TabIndex = 1 };
				DistanceMatrixPlot.Initialize();
				this.TabCollection.AllTabs.Add(DistanceMatrixPlot);
			}
			
			// PCA Plot
			if (tacResult.SampleReader != null) 
			{
				this.PCAPlot = new Graph.PCA.PCAPlotVM(this.SampleTableTab.Table, tacResult, settings.GetSubConfig("PCASubConfig")) { TabIndex = 1 };
				this.PCAPlot.Initialize();
				this.TabCollection.AllTabs.Add(this.PCAPlot);
			}

			// Prebuilt data
			foreach (TACPlot plot in tacResult.ConfigVersion.Plots)
			{
				if (plot.GraphType == "SampleLinePlot")
				{
					// The plot's Data is a ';'-separated list of column keys. For example, "a;b"
					// asks for columns a and b, and each must resolve to a numeric table column or
					// the plot is not added.
					var data = plot.Data.Split(';');
					if (data.Length > 0)
						this.CreateLinePlotIfPossible(plot.Name, false, GetDefaultTransposeOption(plot.Name, plot.Transpose ?? false),
							settings, Graph.DefaultGraphOptions.GetGraphOptions(plot), data);
				}
				else if (plot.GraphType == "SampleBarPlot")
				{
					var data = plot.Data.Split(';');
					if (data.Length > 0)
						this.CreateBarPlotIfPossible(plot.Name, false, GetDefaultTransposeOption(plot.Name, plot.Transpose ?? false),
							settings, Graph.DefaultGraphOptions.GetGraphOptions(plot), data);
				}
			}

			// Percentiles info table (also known as box plot info table) (OPTIONAL)
			if (tacResult.PartExists("sample_data_percentiles.bin"))
			{
				TACLibrary.PercentilesInfoTable perInfo =
					TACLibrary.PercentilesInfoTable.Deserialize(tacResult.GetStreamByName("sample_data_percentiles.bin", System.IO.FileMode.Open, System.IO.FileAccess.Read));
				// The box plot needs at least one step name and one sample; otherwise the
				// percentiles part is ignored.
				if (perInfo != null && perInfo.StepNames != null && perInfo.Samples != null && perInfo.StepNames.Length > 0 && perInfo.Samples.Count > 0)
				{
					this.SignalBoxPlot = new Graph.BoxPlot.SignalBoxPlotVM(perInfo, this.SampleTableTab.Table, settings.GetSubConfig("SignalBoxPlotSubConfig")) { TabIndex = 1 };
					this.SignalBoxPlot.Initialize();
					this.TabCollection.AllTabs.Add(this.SignalBoxPlot);
				}
			}

			// Create Line Plots for custom user saves graphs if exists
			List<CustomGraphInfo> saveCustomGraphs = CustomGraphInfo.Deserialize(this._settings.Get<string>("SampleViewCustomGraphs", null));
			if (saveCustomGraphs != null)
			{
				foreach (CustomGraphInfo item in saveCustomGraphs)
				{
					// Incomplete saved entries are skipped silently. Restored graphs are
					// removable, and transpose defaults to true unless the config holds a value
					// for the title.
					if (item == null || String.IsNullOrEmpty(item.Title) || item.Columns == null || item.Columns.Length == 0)
						continue;

					if(item.Type == Graph.GraphType.LinePlot)
						CreateLinePlotIfPossible(item.Title, true, GetDefaultTransposeOption(item.Title, true), this._settings, GetDefaultGraphOptions(), item.Columns);
					else if(item.Type == Graph.GraphType.BarPlot)
						CreateBarPlotIfPossible(item.Title, true, GetDefaultTransposeOption(item.Title, true), this._settings, GetDefaultGraphOptions(), item.Columns);
				}
			}
		}

		/// <summary>
		/// Return default graph settings for additional graphs that appears in split views.
		/// </summary>
		/// <returns></returns>
		private Graph.DefaultGraphOptions GetDefaultGraphOptions()
		{
			// Each call returns a new options object, so graphs never share one.
			return new Graph.DefaultGraphOptions() {
				LabelSize = 6,
				NumOfTicksY = 11,
				ShowGridY = true,
			};
		}

		/// <summary>
		/// When the table view is applied and there exists a custom additional line graph,
		/// then the graph will be activated.
		/// </summary>
		/// <param name="view"></param>
		private void OnSampleTableViewApplied(object sender, TableViewSetting view)
		{
			// Only default, named views act here, and only while the view is split. After dispose,
			// _dynamicPlots is null, so late events stop here.
			if (view == null || this.Disposed || this._dynamicPlots == null || !view.IsDefault || this.TabCollection.SplitMode == TACResources.ViewModels.SplitOption.None
				|| string.IsNullOrEmpty(view.Name))
			{
				return;
			}
			string viewName = view.Name;
			if (!Utils.TrimEnd(" View", ref viewName, StringComparison.OrdinalIgnoreCase)) // Trim " View" and compare
			{
				// The view setting is not named as "~ View".
				return;
			}
			// Example: a default view named "Signal View" is trimmed to "Signal" and selects the
			// plot titled exactly "Signal".
			Graph.LinePlot.LinePlotVM linePlot = this._dynamicPlots.FirstOrDefault(p => viewName == p.Title);
			if (linePlot != null && !linePlot.CanRemove /*The graph is built-in user-made graphs*/)
			{
				this.TabCollection.ActiveTab(linePlot);
			}
		}

		/// <summary>
		/// Disposes the custom line graph.
		/// </summary>
		private void OnCustomPlot_OnRemoved(object sender, EventArgs e)
		{
			// Unload the graph and remove related table view setting
			Graph.LinePlot.LinePlotVM linePlot = sender as Graph.LinePlot.LinePlotVM;
			if (linePlot == null)
				return;
			// The handler is detached before Dispose so the plot holds no reference back to this
			// view. Removing its sub-config drops the plot's stored settings, so a later graph
			// with the same title starts fresh.
			linePlot.OnRemoved -= OnCustomPlot_OnRemoved;
			this._dynamicPlots.Remove(linePlot);
			linePlot.Dispose();
			this._settings.RemoveSubConfig("SampleViewLineGraphSubConfig." + linePlot.Title);
		}

		private bool GetDefaultTransposeOption(string graphTitle, bool defaultValue = false)
		{
			// The config value stored under the plot's setting key wins; defaultValue is used only
			// when none is stored.
			return ConfigService.Instance.GetConfigValueBool(Graph.LinePlot.LinePlotVM.GetSettingKey(graphTitle), null, defaultValue);
		}

		private Graph.LinePlot.LinePlotVM CreateLinePlotIfPossible(string title, bool canRemove, bool? transpose, ViewerSetting settings, Graph.DefaultGraphOptions graphOptions, params string[] columnKeys)
		{
			// Titles are unique among dynamic plots, so a config plot and a saved graph with the
			// same title produce a single tab, and the first one created wins.
			if (columnKeys == null || columnKeys.Length == 0 || String.IsNullOrEmpty(title) || this._dynamicPlots.Any(t => t.Title == title))
				return null; // not valid or already exist

			Graph.LinePlot.LinePlotVM graph = new Graph.LinePlot.LinePlotVM(title, canRemove, this.SampleTableTab.Table,
				transpose.HasValue ? transpose.Value : GetDefaultTransposeOption(title, false), // Apply transpose parameter
				settings.GetSubConfig(Graph.LinePlot.LinePlotVM.GetSettingKey(title)), graphOptions)
				{ TabIndex = 1 };
			// Set the default ColorColumn, the "Threshold" column
			SetGraphDefaultColorColumn(graph);

			ColumnVM[] columns = new ColumnVM[columnKeys.Length];
			for (int i = 0; i < columns.Length; ++i)
			{
				// Keys must match numeric columns; a single miss abandons the whole graph before
				// it is added to any list.
				ColumnVM col = this.SampleTableTab.Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == columnKeys[i] && c.ValueType == TACLibrary.Table.TableValueType.Number);
				if (col == null)
					return null;
				columns[i] = col;
			}

			// Only removable graphs listen for removal; prebuilt ones stay for the life of the
			// view.
			if (canRemove)
				graph.OnRemoved += OnCustomPlot_OnRemoved;

			graph.SetColumns(columns);
			this._dynamicPlots.Add(graph);
			this.TabCollection.AllTabs.Add(graph);
			return graph;
		}

		private Graph.BarPlot.BarPlotVM CreateBarPlotIfPossible(string title, bool canRemove, bool? transpose, ViewerSetting settings, Graph.DefaultGraphOptions graphOptions, params string[] columnKeys)
		{
			// Only empty keys or an empty title are rejected; unlike line plots, existing titles
			// are not checked.
			if (columnKeys == null || columnKeys.Length == 0 || String.IsNullOrEmpty(title))
				return null; // not valid

			Graph.BarPlot.BarPlotVM graph = new Graph.BarPlot.BarPlotVM(title, canRemove, this.SampleTableTab.Table,
				transpose.HasValue ? transpose.Value : GetDefaultTransposeOption(title, false), // Apply transpose parameter
				settings.GetSubConfig(Graph.LinePlot.LinePlotVM.GetSettingKey(title)), graphOptions)
				{ TabIndex = 1 };
			// Set the default ColorColumn, the "Threshold" column
			SetGraphDefaultColorColumn(graph);

			ColumnVM[] columns = new ColumnVM[columnKeys.Length];
			for (int i = 0; i < columns.Length; ++i)
			{
				ColumnVM col = this.SampleTableTab.Table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == columnKeys[i] && c.ValueType == TACLibrary.Table.TableValueType.Number);
				if (col == null)
					return null;
				columns[i] = col;
			}

			if (canRemove)
				graph.OnRemoved += OnCustomPlot_OnRemoved;

			graph.SetColumns(columns);
			// Bar plots share the line-plot list, so saving, disposal and view-name matching treat
			// them alike.
			this._dynamicPlots.Add(graph);
			this.TabCollection.AllTabs.Add(graph);
			return graph;
		}

		private System.Windows.Controls.Button CreateCustomLinePlotButton()
		{
			System.Windows.Controls.Button btn = new System.Windows.Controls.Button()
			{
				Content = "Create Line Graph",
				Command = new GenericCommand(this.CreateCustomLinePlot, null),
				Margin = new System.Windows.Thickness(5, 4, 0, 0),
				Height = 20,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};
			return btn;
		}

		/// <summary>
		/// This will create a line graph based on columns that selected by user using dialog
		/// </summary>
		private void CreateCustomLinePlot()
		{
			if (this.SampleTableTab == null || this.SampleTableTab.Table == null)
				return;

			// The dialog lists numeric columns in the table's column order. The current tab titles
			// are passed along as well.
			var numericCols = this.SampleTableTab.Table.AllColumns.Where(c => c.ValueType == TACLibrary.Table.TableValueType.Number).OrderBy(c => c.ColumnOrderIndex).ToList();
			
			string defaultGraphName = GetDefaultGraphName("Line Graph");

			using (CustomGraphDialogVM dialogVM = new CustomGraphDialogVM(numericCols, "Create Custom Line Graph", defaultGraphName,
				this.TabCollection.AllTabs.Select(g => g.Title).ToList()))
			{
				if (dialogVM.ShowDialog() == true)
				{
					// The column keys are taken in the reverse order of the dialog's selection.
					string[] columnKeys = dialogVM.SelectedItems.Select(c => c.Column.ColumnID.ColumnKey).Reverse().ToArray();

					// Create a graph
					Graph.LinePlot.LinePlotVM plot = this.CreateLinePlotIfPossible(dialogVM.GraphName, true, true,  this._settings, GetDefaultGraphOptions(), columnKeys);
					if (plot != null)
						this.TabCollection.ActiveTab(plot);
				}
			}
		}

		private string GetDefaultGraphName(string prefix)
		{
			// Get the new tab name based on your prefix
			for (int i = 1; i <= 99; ++i)
			{
				string graphName = prefix + " " + i;
				if (!this.TabCollection.AllTabs.Any(g => g.Title.Equals(graphName, StringComparison.OrdinalIgnoreCase)))
					return graphName;
			}
			return prefix;
		}
		/// <summary>
		/// - Select column named after the graph title followed by " Threshold"
		/// - Otherwise select the first factor column
		/// <param name="graph">Line Graph</param>
		/// </summary>
		private void SetGraphDefaultColorColumn(Graph.LinePlot.LinePlotVM graph)
		{
			// This applies only on the result's first open; otherwise the plot keeps whatever
			// color column it was built with.
			if (this._tacResult.FirstTimeOpen)
			{
				// Set default color column of line plot (compare the column name ignoring case)
				string colNameToLookFor = graph.Title + " Threshold";
				// For example, the title "Signal" looks for a column named "signal threshold" in
				// any case. If none exists, the first factor column is used, and with no factor
				// keys the color column becomes null.
				ColumnVM defaultColumn = this.SampleTableTab.Table.AllColumns.FirstOrDefault(c => c.ColumnName.Equals(colNameToLookFor, StringComparison.OrdinalIgnoreCase));
				if (defaultColumn == null && this._tacResult.FactorColumnKeys.Length != 0)
				{
					// No such column, then use the first factor column.
					defaultColumn = this.SampleTableTab.Table.AllColumns
						.FirstOrDefault(c => c.ColumnID.ColumnKey == this._tacResult.FactorColumnKeys[0]);
				}
				graph.ColorByColumn = defaultColumn;
			}
		}

		protected override void OnSave()
		{
			if (this.SampleTableTab != null)
			{
				this.SampleTableTab.Save();
			}
			if (this.PCAPlot != null)
			{
				this.PCAPlot.Save();
			}
			if (this.EGAClusterPlot != null)
			{
				this.EGAClusterPlot.Save();
			}
			if (this.DistanceMatrixPlot != null)
			{
				this.DistanceMatrixPlot.Save();
			}
			if (this.SignalBoxPlot != null)
			{
				this.SignalBoxPlot.Save();
			}
			if (this.SummaryTab != null)
			{
				this.SummaryTab.Save();
			}
			if (this._dynamicPlots != null) 
			{
				// Save building graphs from custom views
				List<CustomGraphInfo> customGraphsUserMade = new List<CustomGraphInfo>();
				// Every dynamic plot saves its own settings, but only removable ones are recorded
				// in the custom graph list. Prebuilt plots are recreated from the result's config
				// instead.
				foreach (Graph.LinePlot.LinePlotVM graph in this._dynamicPlots)
				{
					if (graph.CanRemove)
						customGraphsUserMade.Add(new CustomGraphInfo(graph));
					graph.Save();
				}
				// Save custom graphs information
				this._settings.Set("SampleViewCustomGraphs", CustomGraphInfo.Serialize(customGraphsUserMade)); // Save the user created graphs
			}

			base.OnSave();
		}

		protected override void OnDispose()
		{
			if (this._dynamicPlots != null) // Remove additional line graph instances
			{
				foreach (Graph.LinePlot.LinePlotVM graph in this._dynamicPlots)
				{
					// Remove events if it's a user's gragh
					if (graph.CanRemove)
						graph.OnRemoved -= OnCustomPlot_OnRemoved;
					graph.Dispose();
				}
				// Setting the list to null turns later view events and saves into no-ops for
				// dynamic plots.
				this._dynamicPlots = null;
			}
			if (this.EGAClusterPlot != null)
			{
				this.EGAClusterPlot.Dispose();
				this.EGAClusterPlot = null;
			}
			if (this.DistanceMatrixPlot != null)
			{
				this.DistanceMatrixPlot.Dispose();
				this.DistanceMatrixPlot = null;
			}
			if (this.PCAPlot != null)
			{
				this.PCAPlot.Dispose();
				this.PCAPlot = null;
			}
			if (this.SignalBoxPlot != null)
			{
				this.SignalBoxPlot.Dispose();
				this.SignalBoxPlot = null;
			}
			if (this.SampleTableTab != null)
			{
				if(this.SampleTableTab.Table != null)
					this.SampleTableTab.Table.TableViewApplied -= OnSampleTableViewApplied;
				this.SampleTableTab.Dispose();
				this.SampleTableTab = null;
			}
			if (this.SummaryTab != null)
			{
				this.SummaryTab.Dispose();
				this.SummaryTab = null;
			}
			base.OnDispose();
		}

	}
}
