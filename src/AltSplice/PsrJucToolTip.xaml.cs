/*
 * Builds the tooltip for a PSR or junction by setting the ID text block and filling an items
 * control with one string per line. The probeset overload puts a formatted genomic position first
 * for PSRs, then appends the lines from GetContent. GetContent reads values that
 * PsrClusterVM.UpdateProbesetData has already written into the probeset VM for the current
 * contrast. A negative displayModeIndex lists splicing index, event, normalized signals and
 * p-values, while zero or above lists one subgroup's average.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using TACLibrary;
using TACResources;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// Interaction logic for psrjuctooltip.xaml
    /// </summary>
    public partial class PsrJucToolTip : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PsrJucToolTip()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show content
        /// </summary>
        /// <param name="pvm">probeset vm</param>
        /// <param name="displayModeIndex">The sub conditoins' index defined in the contrastVM</param>
        /// <param name="pc">the probeset cluster</param>
        public void SetContent(ProbesetVM pvm, int displayModeIndex, PsrClusterVM pc)
        {
            this.idTB.Text = pvm.ID;
            var sourceItems = new List<string>();
            // Only a PsrVM with a cluster gets a position line, and when present it is always the
            // first line.
            if (pvm is PsrVM && pc != null)
            {
                var pos = $"Position: {GenomicPosition.ToFormattedString(pc.GeneInfo.Chromosome, ((PsrVM)pvm).Position, pc.Strand)}";
                sourceItems.Add(pos);

            }
            sourceItems.AddRange(GetContent(pvm, displayModeIndex, pc));
            // A new list is assigned on each call, replacing the lines shown before.
            this.itemsControl.ItemsSource = sourceItems;
        }

        /// <summary>
        /// Generates the content
        /// </summary>
        /// <param name="pvm">probeset vm</param>
        /// <param name="displayModeIndex">the display contrast condition/sub conditoin index</param>
        /// <param name="pc">the probeset cluster</param>
        /// <returns>a list of text content</returns>
        private IEnumerable<string> GetContent(ProbesetVM pvm, int displayModeIndex, PsrClusterVM pc)
        {
            // Subgroup names come from CurrentContrast, so without it, or without data, a single
            // "No Data" line is yielded and iteration stops.
            if (!pvm.HasData || pc == null || pc.CurrentContrast == null)
            {
                yield return "No Data";
                yield break;
            }

            // For an item that is not expressed, at most the chosen subgroup's average is shown,
            // followed by the not-expressed notice; with a negative index only the notice appears.
            if (!pvm.IsExpressedInAtleastOneCondition)
            {
                if (displayModeIndex >= 0)
                {
                    var value = pvm.GetValue(displayModeIndex);
                    if (!float.IsNaN(value))
                    {
                        yield return $"{pc.CurrentContrast.GetSubGroupName(displayModeIndex)} {@"Avg (log2)"}: {Utils.RoundFloatToString(value)}";
                    }
                }
                yield return @"Not Expressed in either Conditions";
            }
            else
            {
                // Each summary line is skipped when its value is NaN, which UpdateProbesetData
                // writes when a column or row value is missing.
                if (displayModeIndex < 0)
                {
                    if (!float.IsNaN(pvm.SplicingIndex))
                    {
                        yield return $"{@"Splicing Index"}: {Utils.RoundFloatToString(pvm.SplicingIndex)}";
                    }
                    // The event lines also need the column itself, because its ColumnName is used
                    // as the label.
                    if (!string.IsNullOrEmpty(pvm.EventName) && pc.EventNameColumn != null)
                    {
                        yield return $"{pc.EventNameColumn.ColumnName}: {pvm.EventName}";
                    }
                    if (!float.IsNaN(pvm.EventScore) && pc.EventScoreColumn != null)
                    {
                        yield return $"{pc.EventScoreColumn.ColumnName}: {Utils.RoundFloatToString(pvm.EventScore)}";
                    }
                    if (pvm.NormalizedSignals != null)
                    {
                        // Position i in NormalizedSignals is the subgroup index that LoadColumns
                        // used to build the columns, so it is passed to GetSubGroupName for the
                        // label.
                        for (int i = 0; i < pvm.NormalizedSignals.Length; i++)
                        {
                            var value = pvm.NormalizedSignals[i];
                            if (!float.IsNaN(value))
                            {
                                yield return $"{pc.CurrentContrast.GetSubGroupName(i)} {@"Normalized Avg (log2)"}: {Utils.RoundFloatToString(value)}";
                            }
                        }
                    }
                    if (!float.IsNaN(pvm.PValue))
                    {
                        yield return $"{@"P-val"}: {Utils.PValueToString(pvm.PValue)}";
                    }
                    if (!float.IsNaN(pvm.FDRPValue))
                    {
                        yield return $"{@"FDR P-val"}: {Utils.PValueToString(pvm.FDRPValue)}";
                    }
                }
                else
                {
                    var value = pvm.GetValue(displayModeIndex);
                    if (!float.IsNaN(value))
                    {
                        yield return $"{pc.CurrentContrast.GetSubGroupName(displayModeIndex)} {@"Avg (log2)"}: {Utils.RoundFloatToString(value)}";
                    }
                }
            }
        }

        /// <summary>
        /// Show content
        /// </summary>
        /// <param name="juc">junction vm</param>
        public void SetContent(JucVM juc)
        {
            // Only the ID is set here; the items control is left unchanged.
            this.idTB.Text = juc.ID;
        }
    }
}
