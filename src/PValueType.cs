/*
 * Declares PValueType with two members, FDR and ANOVA. Since the enum has no explicit values, FDR
 * is 0 and is therefore the default for any unset field or variable of this type.
 */
using System.Windows;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.IO;
using TACLibrary.Table;
using TACResources.Table;
using TACResources;
using TACResources.Dialog;
using TACLibrary.MessageLogging;
using TACViewerLibrary.Graph;
using Pathways;
using Pathways.UI;
using TACViewerLibrary.Graph.ClusteringPlot;
using Microsoft.VisualBasic.FileIO;
using System.Collections.Concurrent;
using TACViewerLibrary.Export;
using TACPCALibrary.PCA;
using TACPCALibrary.Visual3D;
using System.Windows.Controls.Primitives;
using TACViewerLibrary.AltSplice;
using System.Windows.Automation;
namespace TACViewerLibrary
{
    /// <summary>
    /// Defines the source of p-value to be used in the annotation.
    /// </summary>
    public enum PValueType
    {
        FDR,
        ANOVA
    }
}
