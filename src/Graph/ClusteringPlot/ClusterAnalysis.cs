using System;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;
using Function = CenterSpace.NMath.Stats.Distance.Function;


namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /// <summary>
    /// Class for agglomerative hierarchical clustering.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Agglomerative hierarchical clustering iteratively groups items into heiarchical
    /// clusters until all items are grouped into a single cluster.
    /// </para>
    /// <para>
    /// You can specify which type of distance and linkage calculations to use in this analysis. For
    /// distances, <see cref="Distance"/> provides standard functions to
    /// measure the pairwise distance between observations, for example:
    /// </para>
    /// <list type="bullet">
    /// <item><description><see cref="Distance.EuclideanFunction"/></description></item>
    /// <item><description><see cref="Distance.PearsonCorrelationFunction"/></description></item>
    /// </list>
    /// <para>
    /// For linkages, the class <see cref="Linkage"/> provides built in
    /// functions for measuring the distance between newly formed clusters, for example:
    /// </para>
    /// <list type="bullet">
    /// <item><description><see cref="Linkage.AverageFunction"/></description></item>
    /// <item><description><see cref="Linkage.CentroidFunction"/></description></item>
    /// <item><description><see cref="Linkage.CompleteFunction"/></description></item>
    /// <item><description><see cref="Linkage.MedianFunction"/></description></item>
    /// <item><description><see cref="Linkage.SingleFunction"/></description></item>
    /// <item><description><see cref="Linkage.WardFunction"/></description></item>
    /// <item><description><see cref="Linkage.WeightedAverageFunction"/></description></item>
    /// </list>
    /// </remarks>
    public class ClusterAnalysis : ICloneable
    {
        /// <summary>
        /// Cophenetic distances are computed lazily from the linkages and cached here;
        /// PerformClustering resets this to null so a recomputed tree is never paired with stale
        /// values.
        /// </summary>
        protected DoubleVector _cophenetic;
        protected Function _distanceFunction;
        protected DoubleVector _distances;
        protected CenterSpace.NMath.Stats.Linkage.Function _linkageFunction;
        protected DoubleMatrix _linkages;
        protected int _n;         // number of observations in the data


        /// <summary>
        /// Constructs an empty, default <see cref="ClusterAnalysis"/> object using the
        /// default distance and linkage functions. 
        /// </summary>
        public ClusterAnalysis()
        {
            _distanceFunction = _defaultDistanceFunction;
            _linkageFunction = _defaultLinkageFunction;
        }

        
        /// <summary>
        /// Constructs a <see cref="ClusterAnalysis"/> using the specified data and the specified
        /// distance and linkage functions.
        /// </summary>
        /// <param name="data">
        /// The data used to perform the cluster analysis. The rows are the observations in the
        /// data set.
        /// </param>
        public ClusterAnalysis(DoubleMatrix data, Function distanceFunction, CenterSpace.NMath.Stats.Linkage.Function linkageFunction)
        {
            _distanceFunction = distanceFunction;
            _linkageFunction = linkageFunction;

            if (data == null)
            {
                return;
            }

            PerformClustering(data);
        }

        private static Function _defaultDistanceFunction = Distance.EuclideanFunction;
        public static Function DefaultDistanceFunction
        {
            get { return _defaultDistanceFunction; }
            set { _defaultDistanceFunction = value; }
        }

        private static CenterSpace.NMath.Stats.Linkage.Function _defaultLinkageFunction = Linkage.SingleFunction;
        public static CenterSpace.NMath.Stats.Linkage.Function DefaultLinkageFunction
        {
            get { return _defaultLinkageFunction; }
            set { _defaultLinkageFunction = value; }
        }


        /// <summary>
        /// Maps an unordered pair (i, j), i != j, to its slot in a packed lower-triangle array; for
        /// example (2, 5) or (5, 2) gives 5*4/2 + 2 = 12. Argument order does not matter.
        /// </summary>
        private int Compute(int value1, int value2)
        {
            if (value1 < value2)
            {
                return (value2 * (value2 - 1)) / 2 + value1;
            }
            
            return (value1 * (value1 - 1)) / 2 + value2;
        }

        private void PerformClustering(DoubleMatrix data)
        {
            int rows = data.Rows;

            _n = rows;
            DoubleVector distances = GetDistances(data);
            _distances = distances;
            _linkages = this.GetLinkages();

            _cophenetic = null;
        }


        public object Clone()
        {
            // The distance and linkage delegates are shared with the clone, while the vectors and
            // matrix are copied.
            var other = new ClusterAnalysis
            {
                _n = _n,
                _distanceFunction = _distanceFunction,
                _linkageFunction = _linkageFunction,
            };

            if (_cophenetic != null)
            {
                Object copyOf = _cophenetic.Clone();
                other._cophenetic = (DoubleVector)copyOf;
            }

            if (_distances != null)
            {
                other._distances = (DoubleVector)_distances.Clone();
            }

            if (_linkages != null)
            {
                Object copyOf = _linkages.Clone();
                other._linkages = (DoubleMatrix)copyOf;
            }
            
            return other;
        }


        protected DoubleVector GetDistances(DoubleMatrix data)
        {
            // the number of observations in 'data'
            int n = data.Rows;

            // n observations give n(n-1)/2 pairs; for example 4 rows give 6 distances. Zero or one
            // row gives an empty vector.
            double[] dist = new double[((data.Rows - 1) * n) / 2];
            int index = 0;

            // upper triangle of the matrix 'data'
            for (int i = 0; i < data.Rows; i++)
            {
                // The order (i ascending, then j > i) must match the read order in GetLinkages,
                // which consumes these values with a running index.
                for (int j = i + 1; j < data.Rows; j++)
                {
                    DoubleVector item2 = data.Row(j);
                    dist[index++] = _distanceFunction.Invoke(data.Row(i), item2);
                }
            }

            return new DoubleVector(dist);
        }


        /// <summary>
        /// Each output row k records the two node ids merged and their merge distance. Ids below _n
        /// are observations, and id _n + k is the cluster made at step k.
        /// </summary>
        protected DoubleMatrix GetLinkages()
        {
            var matrix = new DoubleMatrix(_n - 1, 3);

            // n leaves plus n-1 merged clusters; for example 4 observations give 7 node ids.
            int nodeCount = 2 * _n - 1;
            int[] clusterSizes = new int[nodeCount];
            // Room for every pair among all 2n-1 node ids, addressed through Compute, so new
            // clusters get distance slots without any reallocation.
            double[] clusterDistances = new double[((nodeCount) * (nodeCount - 1)) / 2];
            int distanceIndex = 0;

            for (int i = 0; i < _n; i++)
            {
                clusterSizes[i] = 1;

                for (int j = i + 1; j < _n; j++)
                {
                    clusterDistances[Compute(i, j)] = _distances[distanceIndex++];
                }
            }

            for (int k = 0; k < matrix.Rows; k++)
            {
                int newCluster = _n + k;
                int first = 0;
                int second = 0;
                // Holds the smallest distance found so far despite its name; it starts at
                // double.MaxValue so the first live pair always wins.
                double maxValue = double.MaxValue;

                for (int i = 0; i < newCluster; i++)
                {
                    // A size of zero marks a node already absorbed into a later cluster, so that
                    // node is skipped.
                    if (clusterSizes[i] != 0)
                    {
                        for (int j = i + 1; j < newCluster; j++)
                        {
                            if (clusterSizes[j] != 0)
                            {
                                int index = Compute(i, j);
                                double distance;
                                // Written as "not >=" rather than "<" so that a NaN distance is
                                // also taken as a new minimum, and ties are won by the pair found
                                // later in the scan.
                                if (!((distance = clusterDistances[index]) >= maxValue))
                                {
                                    first = i;
                                    second = j;
                                    maxValue = distance;
                                }
                            }
                        }
                    }
                }

                matrix[k, 0] = first;
                matrix[k, 1] = second;
                matrix[k, 2] = maxValue;

                // Distances from every other live node to the new cluster must be filled in before
                // first and second are zeroed, because the linkage needs their sizes and pairwise
                // distance.
                for (int i = 0; i < newCluster; i++)
                {
                    if ((clusterSizes[i] != 0) && ((i != first) && (i != second)))
                    {
                        int newIndex = Compute(i, newCluster);
                        int firstIndex = Compute(i, first);
                        int secondIndex = Compute(i, second);
                        int pairIndex = Compute(first, second);
                        clusterDistances[newIndex] = _linkageFunction(clusterDistances[firstIndex], clusterDistances[secondIndex], clusterDistances[pairIndex], (double)clusterSizes[i],
                                                      (double)clusterSizes[first], (double)clusterSizes[second]);
                    }
                }

                // Zeroing first and second retires them, so later steps cannot merge them again.
                clusterSizes[newCluster] = clusterSizes[first] + clusterSizes[second];
                clusterSizes[first] = 0;
                clusterSizes[second] = 0;
            }

            return matrix;
        }

        public void Update(DoubleMatrix data)
        {
            PerformClustering(data);
        }

        public void Update(DoubleMatrix data, Function distance)
        {
            DistanceFunction = distance;
            PerformClustering(data);
        }

        public void Update(DoubleMatrix data, CenterSpace.NMath.Stats.Linkage.Function linkage) 
        {
            LinkageFunction = linkage;
            PerformClustering(data);
        }

        /**
         * wherein 'distance' is a distance function, and 'linkage' is a linkage function.
         */
        public void Update(DoubleMatrix data, Function distance, CenterSpace.NMath.Stats.Linkage.Function linkage)
        {
            DistanceFunction = distance;
            LinkageFunction = linkage;
            PerformClustering(data);
        }


        /// <summary>
        /// For each pair (i, j), both ids are walked up the merge rows until they land in the same
        /// cluster. That row's height is their cophenetic distance. Output order matches Distances.
        /// </summary>
        public DoubleVector CopheneticDistances
        {
            get
            {
                if (_linkages != null)
                {
                    if (_cophenetic == null)
                    {
                        int count = _distances.Length;
                        _cophenetic = new DoubleVector(count);

                        int index = 0;

                        for (int i = 0; i < _n; i++)
                        {
                            for (int j = i + 1; j < _n; j++)
                            {
                                int valueI = i;
                                int valueJ = j;

                                for (int k = 0; k < _linkages.Rows; k++)
                                {
                                    // A node appears in at most one merge as a child, so replacing
                                    // valueI with the new cluster id follows its path toward the
                                    // root.
                                    if ((_linkages[k, 0] == valueI) || (_linkages[k, 1] == valueI))
                                    {
                                        valueI = k + _n;
                                    }
                                    
                                    if ((_linkages[k, 0] == valueJ) || (_linkages[k, 1] == valueJ))
                                    {
                                        valueJ = k + _n;
                                    }
                                    
                                    if (valueI == valueJ)
                                    {
                                        _cophenetic[index++] = _linkages[k, 2];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Returns null when no clustering has been done yet.
                    return null;
                }

                return _cophenetic;
            }
        }

        /// <summary>
        /// Gets the distance function used to calculate distances between observations.
        /// </summary>
        public Function DistanceFunction
        {
            get { return _distanceFunction; }
            set { _distanceFunction = value; }
        }

        /// <summary>
        /// Gets the distances between the observations in the data set.
        /// </summary>
        public DoubleVector Distances
        {
            get { return _distances; }
        }

        /// <summary>
        /// Gets the linkage function used to define the distance between two clusters.
        /// </summary>
        public CenterSpace.NMath.Stats.Linkage.Function LinkageFunction
        {
            get { return _linkageFunction; }
            set { _linkageFunction = value; }
        }

        /// <summary> 
        /// Gets the partial clustering result.
        /// </summary>
        /// <remarks>
        /// Each row of the matrix contains information about a tree's branch.
        /// </remarks>
        public DoubleMatrix Linkages
        {
            get { return _linkages; }
        }

        /// <summary>
        /// Gets the number of observations in the data.
        /// </summary>
        public int N
        {
            get { return _n; }
        }
    }
}
