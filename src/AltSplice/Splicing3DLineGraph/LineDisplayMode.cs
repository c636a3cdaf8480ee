/*
 * Declares LineDisplayMode with three members: Signal, Normalized and SplicingIndex.
 */
using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Media.Media3D;
using TACLibrary;
using TACLibrary.Table;
using System.Windows.Threading;
namespace TACViewerLibrary.AltSplice.Splicing3DLineGraph
{
    public enum LineDisplayMode { Signal, Normalized, SplicingIndex }

}
