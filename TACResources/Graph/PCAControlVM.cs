using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TACLibrary.Config;
using TACPCALibrary;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACResources.Graph
{
	/// <summary>
	/// State of a 3D plot of table rows (samples): the three coordinates of each point, by default
	/// the first principal components of the rows' signals (subclasses may supply others), and per
	/// point its ID, colour, selection and label. RefreshFlag changes whenever a view must redraw.
	/// </summary>
	public class PCAControlVM : DisposableVM
	{
		private const string ColorBySettingKey = "PCA_ColorByColumn";
		private static readonly Color _noValueColor = Colors.Gray;

		private readonly TableVM _table;
		private readonly ViewerSetting _settings;
		protected PCADataRow[] _currentPCARows;
		private PCAData _pca;
		private int _refreshFlag;
		private string _colorByColumn;

		public PCAControlVM(TableVM table, ViewerSetting settings)
		{
			_table = table;
			_settings = settings;
			_colorByColumn = settings.Get<string>(ColorBySettingKey);
			_table.Collection.SelectionChanged += OnTableSelectionChanged;
		}

		/// <summary>
		/// Raised when a load has put new points in PCA.
		/// </summary>
		public event EventHandler PCALoaded;

		#region Properties

		public virtual PCADataType CurrentDataType
		{
			get { return PCADataType.SampleSignals; }
		}

		/// <summary>
		/// The table rows of the points, in point order.
		/// </summary>
		public RowVM[] CurrentRows { get; protected set; }

		/// <summary>
		/// The points; null while there are none.
		/// </summary>
		public PCAData PCA
		{
			get { return _pca; }
			protected set { SetField(ref _pca, value); }
		}

		public int RefreshFlag
		{
			get { return _refreshFlag; }
			set { SetField(ref _refreshFlag, value); }
		}

		/// <summary>
		/// Whether the PCA options apply (not to precomputed coordinates).
		/// </summary>
		public bool ShowPCAOptions { get; set; } = true;

		/// <summary>
		/// Key of the factor column whose values colour the points; saved with the settings.
		/// </summary>
		public string ColorByColumn
		{
			get { return _colorByColumn; }
			set
			{
				if (SetField(ref _colorByColumn, value))
				{
					UpdateColorMap();
					RefreshFlag++;
				}
			}
		}

		/// <summary>
		/// Point index of each row ID.
		/// </summary>
		public Dictionary<string, int> IDMap { get; private set; }

		public Color[] ColorMap { get; private set; }

		public bool[] SelectionMap { get; private set; }

		public string[] LabelMap { get; private set; }

		#endregion

		#region Loading

		/// <summary>
		/// Shows the rows: computes their principal components, here or in the background.
		/// Rows and pcaRows pair up one to one; otherwise the plot is cleared.
		/// </summary>
		public virtual void Load(RowVM[] rows, PCADataRow[] pcaRows, bool loadInBackground = true)
		{
			CurrentRows = rows;
			_currentPCARows = pcaRows;
			if (rows == null || pcaRows == null || rows.Length != pcaRows.Length || rows.Length == 0)
			{
				ClearPCA();
				return;
			}
			if (!loadInBackground)
			{
				SetPCA(pcaRows, PCAData.Compute(pcaRows));
				return;
			}

			// The old points no longer match CurrentRows.
			ClearPCA();
			PCAData pca = null;
			TaskHelper.RunAsync(() => pca = PCAData.Compute(pcaRows), ex =>
			{
				if (ex == null)
				{
					SetPCA(pcaRows, pca);
				}
			}, true);
		}

		private void SetPCA(PCADataRow[] pcaRows, PCAData pca)
		{
			// A later load has replaced the rows in the meantime.
			if (Disposed || pcaRows != _currentPCARows)
			{
				return;
			}
			PCA = pca;
			UpdateIDMap();
			UpdateColorMap();
			UpdateShapeMap();
			UpdateSelectionMap(false);
			UpdateLabelMap();
			RefreshFlag++;
			RaisePCALoadedEvent();
		}

		protected void ClearPCA()
		{
			PCA = null;
			IDMap = null;
			ColorMap = null;
			SelectionMap = null;
			LabelMap = null;
			RefreshFlag++;
		}

		protected void RaisePCALoadedEvent()
		{
			PCALoaded?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Point maps

		protected void UpdateIDMap()
		{
			IDMap = PCA == null ? null : Enumerable.Range(0, CurrentRows.Length).ToDictionary(i => CurrentRows[i].ID);
		}

		/// <summary>
		/// Each value of the ColorByColumn factor gets a series colour, in sorted order; points
		/// without a value, or with no column chosen, are grey.
		/// </summary>
		protected void UpdateColorMap()
		{
			if (PCA == null)
			{
				ColorMap = null;
				return;
			}
			var values = _currentPCARows.Select(r =>
			{
				string value;
				return ColorByColumn != null && r.Factors.TryGetValue(ColorByColumn, out value) ? value : null;
			}).ToArray();
			var colorIndex = values.Where(v => !string.IsNullOrEmpty(v)).Distinct().OrderBy(v => v)
				.Select((v, i) => new { v, i }).ToDictionary(x => x.v, x => x.i);
			ColorMap = values.Select(v => string.IsNullOrEmpty(v) ? _noValueColor : ResourceUtils.IndexToColor2(colorIndex[v])).ToArray();
		}

		/// <summary>
		/// Every point has the same shape: nothing in the plot chooses a shape column, so there is no
		/// per-point shape to rebuild.
		/// </summary>
		protected void UpdateShapeMap()
		{
		}

		/// <summary>
		/// Marks the points whose rows are selected in the table; with refresh the view redraws.
		/// </summary>
		protected void UpdateSelectionMap(bool refresh)
		{
			SelectionMap = PCA == null ? null : CurrentRows.Select(r => r.IsSelected).ToArray();
			if (refresh)
			{
				RefreshFlag++;
			}
		}

		protected void UpdateLabelMap()
		{
			LabelMap = PCA == null ? null : CurrentRows.Select(r => r.ID).ToArray();
		}

		private void OnTableSelectionChanged(object sender, EventArgs e)
		{
			UpdateSelectionMap(true);
		}

		#endregion

		public void Save()
		{
			_settings.Set(ColorBySettingKey, ColorByColumn);
		}

		protected override void OnDispose()
		{
			_table.Collection.SelectionChanged -= OnTableSelectionChanged;
			base.OnDispose();
		}
	}
}
