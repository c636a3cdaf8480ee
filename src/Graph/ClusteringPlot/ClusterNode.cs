/*
 * Builds a binary tree for drawing a hierarchical clustering. Leaves sit at X 0 with Y spread
 * evenly over 0 to 1 by data index, and each linkage sits at X equal to its merge distance with Y
 * midway between its two children. Calling Initialize on the root recurses through OnInitialize
 * children first, so every Y is set bottom-up before a parent averages them. GetLeaves walks the
 * tree depth-first, left subtree before right, which gives the leaf order.
 */
using System.Collections.Generic;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /// <summary>
    /// 用于绘制层次聚类的图形。外面必须对结果转置，以适应X轴是聚类节点，而不是数据节点。
    /// X轴是聚类节点，Y轴是聚类标号。
    /// </summary>
    public abstract class ClusterNode
    {
        public double X { get; protected set; }
        public double Y { get; protected set; }

        public abstract IEnumerable<ClusterLeave> GetLeaves();

        public ClusterNode()
        {
        }

        public void Initialize()
        {
            OnInitialize();
        }

        public abstract ClusterNodeType NodeType { get; }

        protected abstract void OnInitialize();
    }

    /// <summary>
    /// 连接两个点的节点，node1-X-node2。
    /// </summary>
    public class ClusterLinkage : ClusterNode
    {
        public readonly int LinkageIndex;
        public readonly string LinkageNumberString;

        /// <summary>
        /// 左节点。
        /// </summary>
        public ClusterNode Node1 { get; set; }

        /// <summary>
        /// 右节点。
        /// </summary>
        public ClusterNode Node2 { get; set; }

        public override ClusterNodeType NodeType
        {
            get { return ClusterNodeType.Linkage; }
        }

        public ClusterLinkage(int linkageIndex, ClusterNode node1, ClusterNode node2, double d)
        {
            LinkageIndex = linkageIndex;
            // The display number is one-based, so linkage index 0 shows as "1".
            LinkageNumberString = (LinkageIndex + 1).ToString();
            Node1 = node1;
            Node2 = node2;
            // X holds the merge distance d at once, while Y stays unset until Initialize runs.
            X = d;
        }
        protected override void OnInitialize()
        {
            // Both children must be initialized first because Y averages their Y values; for
            // example, leaves at 0.25 and 0.75 give this linkage 0.5.
            Node1.Initialize();
            Node2.Initialize();
            Y = (Node1.Y + Node2.Y) / 2;
        }
        public override IEnumerable<ClusterLeave> GetLeaves()
        {
            foreach (var l in Node1.GetLeaves())
            {
                yield return l;
            }
            foreach (var l in Node2.GetLeaves())
            {
                yield return l;
            }
        }
    }

    /// <summary>
    /// 每个叶节点的X总是0。
    /// </summary>
    public class ClusterLeave : ClusterNode
    {
        public int NodeIndex { get; set; }
        public int NodeNumber { get; set; }

        public int TotalRowCount { get; private set; }

        public override ClusterNodeType NodeType
        {
            get { return ClusterNodeType.Leave; }
        }

        /// <param name="nodeIndex">数据节点的索引。</param>
        /// <param name="nodeNumber">数据节点显示的编号，从1开始。</param>
        public ClusterLeave(int nodeIndex, int nodeNumber, int totalRowCount)
        {
            NodeIndex = nodeIndex;
            NodeNumber = nodeNumber;
            TotalRowCount = totalRowCount;

            X = 0;
        }

        protected override void OnInitialize()
        {
            // Maps indices 0 to TotalRowCount - 1 onto 0 to 1; with 5 rows, index 2 gives 2 / 4 =
            // 0.5. With TotalRowCount 1 this is 0 / 0 in floating point, which gives NaN rather
            // than an exception.
            Y = (double)NodeIndex / (TotalRowCount - 1);
        }

        public override IEnumerable<ClusterLeave> GetLeaves()
        {
            yield return this;
        }
    }
}
