using System;
using System.Linq;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;
using TACLibrary.SampleData;
using TACResources.Table;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
	/// <summary>
	/// The values of a clustered heat map: rows and columns are each ordered by agglomerative
	/// hierarchical clustering (<see cref="ClusterAnalysis"/>, average linkage), and the dendrograms
	/// are the linkages. Row and column arguments of the getters are display positions; RowLeaves and
	/// ColLeaves map them to indices into Rows and SampleRows.
	/// </summary>
	public class HierarchicalClusteringData
	{
		private readonly float[,] _values;

		/// <summary>
		/// Clusters the tc_table rows by their signals over the samples (Euclidean distance), and the
		/// samples by their signals over the rows.
		/// </summary>
		public HierarchicalClusteringData(SampleDataReader reader, RowVM[] sampleRows, RowVM[] rows)
			: this(rows, sampleRows, new float[rows.Length, sampleRows.Length])
		{
			var rowData = new DoubleMatrix(rows.Length, sampleRows.Length);
			var colData = new DoubleMatrix(sampleRows.Length, rows.Length);
			for (int i = 0; i < rows.Length; i++)
			{
				float[] samples = reader.GetProbesetRow(false, false, rows[i].RowIndex).Samples;
				for (int j = 0; j < sampleRows.Length; j++)
				{
					_values[i, j] = samples[sampleRows[j].RowIndex];
					rowData[i, j] = colData[j, i] = _values[i, j];
				}
			}
			int[] rowLeaves, colLeaves;
			RowLinkageInfos = Cluster(rowData, Distance.EuclideanFunction, out rowLeaves);
			ColLinkageInfos = Cluster(colData, Distance.EuclideanFunction, out colLeaves);
			RowLeaves = rowLeaves;
			ColLeaves = colLeaves;
			SetMinMax();
		}

		/// <summary>
		/// Clusters rows and columns by a distance matrix indexed by the rows' RowIndex (rows and
		/// columns are usually the same samples); the values shown are the distances.
		/// </summary>
		public HierarchicalClusteringData(float[,] distances, RowVM[] rows, RowVM[] cols)
			: this(rows, cols, new float[rows.Length, cols.Length])
		{
			for (int i = 0; i < rows.Length; i++)
			{
				for (int j = 0; j < cols.Length; j++)
				{
					_values[i, j] = distances[rows[i].RowIndex, cols[j].RowIndex];
				}
			}
			int[] rowLeaves, colLeaves;
			RowLinkageInfos = Cluster(IndexMatrix(rows.Length), LookUp(distances, rows), out rowLeaves);
			ColLinkageInfos = Cluster(IndexMatrix(cols.Length), LookUp(distances, cols), out colLeaves);
			RowLeaves = rowLeaves;
			ColLeaves = colLeaves;
			SetMinMax();
		}

		private HierarchicalClusteringData(RowVM[] rows, RowVM[] sampleRows, float[,] values)
		{
			Rows = rows;
			SampleRows = sampleRows;
			_values = values;
		}

		#region Properties

		/// <summary>
		/// The heat map rows (genes, or samples in a distance matrix), in their original order.
		/// </summary>
		public RowVM[] Rows { get; }

		/// <summary>
		/// The heat map columns (samples), in their original order.
		/// </summary>
		public RowVM[] SampleRows { get; }

		public int RowCount
		{
			get { return Rows.Length; }
		}

		public int ColCount
		{
			get { return SampleRows.Length; }
		}

		/// <summary>
		/// Index into Rows of the row shown at each position (kept in step when a cluster is swapped).
		/// </summary>
		public int[] RowLeaves { get; }

		/// <summary>
		/// Index into SampleRows of the column shown at each position.
		/// </summary>
		public int[] ColLeaves { get; }

		/// <summary>
		/// The row merges in merge order; LinkageIndex is the position in this array.
		/// </summary>
		public ClusterLinkage[] RowLinkageInfos { get; }

		public ClusterLinkage[] ColLinkageInfos { get; }

		/// <summary>
		/// The smallest and largest value, missing values left out.
		/// </summary>
		public float Min { get; private set; }

		public float Max { get; private set; }

		#endregion

		#region Access by display position

		/// <summary>
		/// The row shown at a position, or null outside the heat map.
		/// </summary>
		public RowVM GetRow(int row)
		{
			return row >= 0 && row < RowCount ? Rows[RowLeaves[row]] : null;
		}

		/// <summary>
		/// The sample shown at a column position, or null outside the heat map.
		/// </summary>
		public RowVM GetCol(int col)
		{
			return col >= 0 && col < ColCount ? SampleRows[ColLeaves[col]] : null;
		}

		public double GetValue(int row, int col)
		{
			return _values[RowLeaves[row], ColLeaves[col]];
		}

		#endregion

		#region Clustering

		/// <summary>
		/// Clusters the observations (rows of data) and builds the dendrogram: a leaf per observation
		/// and a linkage per merge, leaves numbered in the order the tree shows them.
		/// </summary>
		private static ClusterLinkage[] Cluster(DoubleMatrix data, Distance.Function distance, out int[] leaves)
		{
			int n = data.Rows;
			if (n < 2)
			{
				leaves = Enumerable.Range(0, n).ToArray();
				return new ClusterLinkage[0];
			}
			DoubleMatrix linkages = new ClusterAnalysis(data, distance, Linkage.AverageFunction).Linkages;

			// Node ids as in ClusterAnalysis: below n the observations, n + k the cluster of merge k.
			var nodes = new ClusterNode[2 * n - 1];
			for (int i = 0; i < n; i++)
			{
				nodes[i] = new ClusterLeave(0, i, n);
			}
			var links = new ClusterLinkage[n - 1];
			for (int k = 0; k < n - 1; k++)
			{
				nodes[n + k] = links[k] = new ClusterLinkage(k, nodes[(int)linkages[k, 0]], nodes[(int)linkages[k, 1]], linkages[k, 2]);
			}

			ClusterLinkage root = links[n - 2];
			ClusterLeave[] ordered = root.GetLeaves().ToArray();
			for (int p = 0; p < n; p++)
			{
				ordered[p].NodeIndex = p;
			}
			leaves = ordered.Select(l => l.NodeNumber).ToArray();
			root.Initialize();
			return links;
		}

		/// <summary>
		/// One observation per row holding just its index, for clustering by a precomputed distance.
		/// </summary>
		private static DoubleMatrix IndexMatrix(int count)
		{
			var data = new DoubleMatrix(count, 1);
			for (int i = 0; i < count; i++)
			{
				data[i, 0] = i;
			}
			return data;
		}

		private static Distance.Function LookUp(float[,] distances, RowVM[] rows)
		{
			return (a, b) => distances[rows[(int)a[0]].RowIndex, rows[(int)b[0]].RowIndex];
		}

		private void SetMinMax()
		{
			var values = _values.Cast<float>().Where(v => !float.IsNaN(v)).DefaultIfEmpty(0).ToArray();
			Min = values.Min();
			Max = values.Max();
		}

		#endregion
	}
}
