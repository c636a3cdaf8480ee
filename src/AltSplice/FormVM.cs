/*
 * Declares two enums of display choices: ColorBy with FoldChange and Intensity, and
 * GenomicViewMode with three view modes.
 */
using System.Windows;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACViewerLibrary.AllConditions;
using TACViewerLibrary.Export;
using TACViewerLibrary.Graph;
namespace TACViewerLibrary.AltSplice
{
    public enum ColorBy { FoldChange, Intensity };
    public enum GenomicViewMode { StructureView, TruncatedView, GenomicView };
}
