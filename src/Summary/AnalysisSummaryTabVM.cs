/*
 * Builds a read-only FlowDocument that summarizes one TACResult for the "Analysis Summary" tab.
 * OnCreateDocument reads the result's properties and, where present, its named parts
 * (summarize_method.xml, attribute_table.xml, expression_summary.bin, the two sources-of-variation
 * files and ega_parameters.txt). It writes them out in a fixed order: header facts, attribute
 * columns, algorithm settings, a contrast table with an up/down bar chart, then a
 * sources-of-variation chart. Text goes through inherited paragraph, run and table helpers, and
 * charts are rendered to bitmaps and embedded inline. The only shared state is the TACResult
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;

using TACResources;
using TACResources.Graph;

using TACViewerLibrary.Graph.BarChart;

namespace TACViewerLibrary.Summary
{
    public class AnalysisSummaryTabVM : BaseSummaryTabVM
    {
        #region Constructors

        /// <summary>
        /// Set once in the constructor; every section of the document reads from it, and no section
        /// guards against it being null.
        /// </summary>
        private readonly TACResult _tacResult;

        /// <summary>
        /// The string passed to the base constructor is the tab's title.
        /// </summary>
        public AnalysisSummaryTabVM(TACResult tacResult) : base("Analysis Summary")
        {
            _tacResult = tacResult;
        }

        #endregion

        #region Implement Methods

        protected override FrameworkElement CreateNewView()
        {
            return new AnalysisSummaryTabView();
        }

        /// <summary>
        /// The order of the calls below is the order of the sections in the document, so moving a
        /// call moves that section.
        /// </summary>
        protected override FlowDocument OnCreateDocument()
        {
            var doc = new FlowDocument();

            AddParagraph(doc, 0, _tacResult.ResultName, true, true, 16);

            // Values that are null or empty are dropped by AddKeyValuePair, so optional facts
            // simply leave no line rather than an empty "Key:" line.
            AddKeyValuePair("Data Created", _tacResult.DateCreated.ToString(), doc);
            AddKeyValuePair("Array Type", _tacResult.ArrayType.ToString(), doc);

            AddKeyValuePair("Analysis Type", Utils.GetAnalysisTypeName(_tacResult.AnalysisType), doc);

            // The version, the summarization method and the AUC threshold all need ConfigVersion,
            // so a result without one shows none of the three.
            if (_tacResult.ConfigVersion != null)
            {
                AddKeyValuePair("Analysis Version", _tacResult.ConfigVersion.Version, doc);

                // Each named part is checked with PartExists before it is opened; a part that is
                // missing or parses to null adds nothing.
                if (_tacResult.PartExists("summarize_method.xml"))
                {
                    var summarizeMethod = ProbesetSummarizeMethod.ReadFromStream(_tacResult.GetStreamByName("summarize_method.xml", FileMode.Open, FileAccess.Read));
                    if (summarizeMethod != null)
                    {
                        AddKeyValuePair("Summarization Method", summarizeMethod.Name, doc);
                    }
                }

                var posNegAUCThreshold = _tacResult.ConfigVersion.GetPosNegAUCThreshold();
                // The threshold is listed only when Value2 holds text, under the parameter's own
                // Name, with the value passed through the English-to-current-locale float
                // conversion.
                if (posNegAUCThreshold != null && !String.IsNullOrEmpty(posNegAUCThreshold.Value2))
                {
                    AddKeyValuePair(posNegAUCThreshold.Name, Utils.ConvertFloat_EN_StringToCurrentLocale(posNegAUCThreshold.Value2), doc);
                }
            }

            // Species is appended in parentheses only when both are set, e.g. version "v1" and
            // species "S" give "v1 (S)"; a species without a version shows nothing here.
            if (!String.IsNullOrEmpty(_tacResult.GenomeVersion))
            {
                var v = _tacResult.GenomeVersion;
                if (!String.IsNullOrEmpty(_tacResult.GenomeSpecies))
                {
                    v = $"{v} ({_tacResult.GenomeSpecies})";
                }
                AddKeyValuePair("Genome Version", v, doc);
            }

            // Organism is listed only when it differs from GenomeSpecies, so it is not repeated
            // beside the genome line; an empty organism is still dropped by AddKeyValuePair.
            if (_tacResult.Organism != _tacResult.GenomeSpecies)
            {
                AddKeyValuePair("Organism", _tacResult.Organism, doc);
            }
            AddKeyValuePair("Annotation", _tacResult.TranscriptAnnotationFileName, doc);

            AddKeyValuePair("Map File", _tacResult.MapFileName, doc);

            if (_tacResult.PartExists("attribute_table.xml"))
            {
                var attributeTable = TACAttributeTable.Deserialize(
                    _tacResult.GetStreamByName("attribute_table.xml", FileMode.Open, FileAccess.Read));
                if (attributeTable != null)
                {
                    // Columns are grouped by type and emitted in enum order of the type, and the
                    // Others group is skipped entirely.
                    foreach (var group in attributeTable.Columns.GroupBy(g => g.ColumnType).OrderBy(g => g.Key).ToList())
                    {
                        if (group.Key == TACAttributeColumnType.Others)
                        {
                            continue;
                        }

                        foreach (var col in group)
                        {
                            string columnName;
                            // In the two AS analysis types, GroupLabel columns show their bare
                            // name; every other column gets its type label in parentheses, e.g.
                            // "Tissue (Type)".
                            if ((_tacResult.AnalysisType == AnalysisType.AS_Conservative || _tacResult.AnalysisType == AnalysisType.AS_Extended) &&
                                col.ColumnType == TACAttributeColumnType.GroupLabel)
                            {
                                columnName = col.ColumnName;
                            }
                            else
                            {
                                columnName = $"{col.ColumnName} ({TACAttributeColumnTypeNameConverter.GetTACAttributeColumnName(group.Key)})";
                            }
                            // Levels are joined with "; ", e.g. levels A and B give "A; B"; a
                            // column with no levels yields an empty value and so no line.
                            AddKeyValuePair(columnName, String.Join("; ", col.Levels), doc);
                        }
                    }
                }
            }

            AddAlgorithmSettings(doc);

            var contrastMatrix = _tacResult.ContrastMatrix;
            if (contrastMatrix != null)
            {
                // Stays null when the part is absent; every Up/Down cell is then blank and the
                // up/down chart is skipped.
                List<ExpressionSummary> expressionSummaries = null;
                if (_tacResult.PartExists("expression_summary.bin"))
                {
                    expressionSummaries = ExpressionSummary.Deserialize(_tacResult.GetStreamByName("expression_summary.bin", FileMode.Open, FileAccess.Read));
                }

                var table = new List<string[]>();
                // Header row; the Count > 1 check below means a table with only this row is never
                // added.
                table.Add(new [] { "Comparison", "Group 1", "Group 2", "Count 1", "Count 2", "Up", "Down" });

                foreach (var contrast in contrastMatrix.Contrasts)
                {
                    // Contrasts of type Others and internal sub-contrasts get no row.
                    if (contrast.ContrastType == ContrastType.Others || contrast.InternalSubContrast)
                    {
                        continue;
                    }

                    // Summaries are matched to contrasts by ContrastIndex; a contrast with no
                    // matching summary gets blank Up and Down cells rather than zeros.
                    var summary = expressionSummaries?.FirstOrDefault(e => e.ContrastIndex == contrast.ContrastIndex);

                    string up, down;
                    if (summary != null)
                    {
                        up = summary.UpRegulated.ToString();
                        down = summary.DownRegulated.ToString();
                    }
                    else
                    {
                        up = String.Empty;
                        down = String.Empty;
                    }


                    // Group 1 and Group 2 come from the first two entries of GroupNames, so each
                    // listed contrast is expected to have at least two.
                    table.Add(new []
                    {
                        contrast.ContrastName,
                        contrast.GroupNames[0],
                        contrast.GroupNames[1],
                        contrast.GetGroup1SampleCount().ToString(),
                        contrast.GetGroup2SampleCount().ToString(),
                        up,
                        down
                    });
                }

                if (table.Count > 1)
                {
                    // The flag array has one entry per column and marks the four count columns
                    // true, leaving the three text columns false.
                    AddTable(doc, table, true, new[] { false, false, false, true, true, true, true });
                }

                // Runs whenever a contrast matrix exists; with no summaries the builder returns
                // null and AddBarChart does nothing.
                AddBarChart(doc, this.CreateUpDownBarChart(doc, expressionSummaries, contrastMatrix));
            }

            AddLineBreak(doc);
            // The sources-of-variation chart is attempted whether or not a contrast matrix exists.
            AddBarChart(doc, this.CreateSourcesOfVariationsBarChart());

            return doc;
        }

        #endregion

        #region Private Methods - Create Summary Objects

        /// <summary>
        /// Makes one bar group per expression summary, not per table row, each with Total,
        /// Up-Regulated and Down-Regulated bars. Every summary's ContrastIndex must match some
        /// contrast, because First throws when none does.
        /// </summary>
        private BarChartVM CreateUpDownBarChart(FlowDocument doc, List<ExpressionSummary> expressionSummaries, ContrastMatrix contrastMatrix)
        {
            if (expressionSummaries == null || expressionSummaries.Count == 0 || contrastMatrix == null)
            {
                return null;
            }

            var barChart = new BarChartVM("Differential Expressed Genes");
            var maxValue = 0;
            for (var i = 0; i < expressionSummaries.Count; ++i)
            {
                var exp = expressionSummaries[i];
                var barItem = new BarItemVM(contrastMatrix.Contrasts.First(c => c.ContrastIndex == exp.ContrastIndex).ContrastName);

                barItem.Bars.Add(new BarVM { Value = exp.Total, GroupName = "Total" } );
                barItem.Bars.Add(new BarVM { Value = exp.UpRegulated, GroupName = "Up-Regulated" });
                barItem.Bars.Add(new BarVM { Value = exp.DownRegulated, GroupName = "Down-Regulated" });

                barChart.Collection.Add(barItem);

                if (exp.Total > maxValue) { maxValue = exp.Total; }
            }

            // These brushes are keyed by the same GroupName strings used on the bars, and they are
            // set before AutoCreateLegendAndAssignColor is called.
            barChart.Legends["Total"] = Brushes.LightGray;
            barChart.Legends["Up-Regulated"] = ResourceUtils.GetAlphaBlendedColor(ResourceUtils.UpRegulatedColor, 0.5).ToBrush();
            barChart.Legends["Down-Regulated"] = ResourceUtils.GetAlphaBlendedColor(ResourceUtils.DownRegulatedColor, 0.5).ToBrush();

            barChart.AutoCreateLegendAndAssignColor();

            // The axis top is the largest Total plus 10%, truncated, then raised to a multiple of
            // 5: 47 gives 51.7, then 51, then 55; 123 gives 135, which stays. A largest Total of 0
            // gives a range of 0 to 0.
            maxValue = (int)(maxValue*1.1);
            while(maxValue%5 != 0)
            {
                ++maxValue;
            }

            barChart.Range = new GraphRange(0, maxValue);

            return barChart;
        }

        /// <summary>
        /// Charts variation per factor, optionally paired with a "Before" bar. The "after" file is
        /// required, while the "before" file is optional.
        /// </summary>
        private BarChartVM CreateSourcesOfVariationsBarChart()
        {
            List<SourcesOfVariation> varsBefore = null;
            List<SourcesOfVariation> vars = null;

            if (_tacResult.PartExists("sources_of_variations_before.txt"))
            {
                varsBefore = SourcesOfVariation.ReadFromStream(_tacResult.GetStreamByName("sources_of_variations_before.txt", FileMode.Open, FileAccess.Read));
            }
            if (_tacResult.PartExists("sources_of_variations.txt"))
            {
                vars = SourcesOfVariation.ReadFromStream(_tacResult.GetStreamByName("sources_of_variations.txt", FileMode.Open, FileAccess.Read));
            }

            if (vars == null || vars.Count == 0)
            {
                return null;
            }
            // A "before" list whose length differs from the "after" list suppresses the whole
            // chart, because the bars are paired by position.
            if (varsBefore != null && varsBefore.Count != vars.Count)
            {
                return null;
            }

            var barChart = new BarChartVM("Sources of Variation");
            // Pairing is purely by index, so the before file must list its factors in the same
            // order; labels come from the after list only.
            for (var i = 0; i < vars.Count; ++i)
            {
                var @var = vars[i];
                var barItem = new BarItemVM(@var.FactorName);

                if (varsBefore != null)
                {
                    var varBefore = varsBefore[i];
                    barItem.Bars.Add(new BarVM { Value = varBefore.Value, GroupName = "Before"});
                }

                // The group name is the factor's column-type label, so factors of the same type
                // share one legend entry and color.
                barItem.Bars.Add(new BarVM { Value = @var.Value, GroupName=TACAttributeColumnTypeNameConverter.GetTACAttributeColumnName(@var.FactorType)});

                barChart.Collection.Add(barItem);
            }

            if (varsBefore != null)
            {
                barChart.Legends["Before"] = Brushes.LightGray;
            }

            // A repeated factor type overwrites the same legend key with the same brush, derived
            // from the type's integer value and blended at 0.5.
            foreach(var @var in vars)
            {
                barChart.Legends[TACAttributeColumnTypeNameConverter.GetTACAttributeColumnName(@var.FactorType)] =
                    ResourceUtils.IndexToColor2((int)@var.FactorType).GetAlphaBlendedColor(0.5).ToBrush();
            }

            barChart.AutoCreateLegendAndAssignColor();

            return barChart;
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// A null chart adds nothing. Otherwise the chart is rendered to a bitmap, shown in an
        /// Image sized to the bitmap, and wrapped in an InlineUIContainer so it can sit inside a
        /// paragraph.
        /// </summary>
        private void AddBarChart(FlowDocument doc, BarChartVM barChart)
        {
            if (barChart == null)
            {
                return;
            }

            var p = CreateParagraph(0);
            var bitmap = barChart.CreateImage();

            var imageControl = new Image
            {
                Width = bitmap.Width,
                Height = bitmap.Height,
                Source = bitmap
            };

            var c = new InlineUIContainer(imageControl);
            p.Inlines.Add(c);

            doc.Blocks.Add(p);
        }

        private void AddKeyValuePair(string key, string value, FlowDocument doc)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            // Produces a single "key: value" run, for example "Array Type: X".
            AddParagraph(doc, 0, key + ": " + value, false, false, 13);
        }

        /// <summary>
        /// Without an AlgorithmSetting nothing is added, not even the line break. Analysis types
        /// other than the four listed get only the line break.
        /// </summary>
        private void AddAlgorithmSettings(FlowDocument doc)
        {
            if (_tacResult.AlgorithmSetting == null)
            {
                return;
            }

            AddLineBreak(doc);

            switch (_tacResult.AnalysisType)
            {
                case AnalysisType.Primary_Gene:
                case AnalysisType.Primary_Exon:
                    this.AddExpressionSettings(doc, _tacResult.AnalysisType);
                    break;

                case AnalysisType.AS_Conservative:
                case AnalysisType.AS_Extended:
                    this.AddEGASettings(doc);
                    break;
            }
        }

        /// <summary>
        /// Reads ega_parameters.txt as tab-separated lines. It skips the first line as a header,
        /// then skips blank lines, lines with fewer than two fields and lines with an empty key or
        /// value; extra fields are ignored.
        /// </summary>
        private void AddEGASettings(FlowDocument doc)
        {
            if (!_tacResult.PartExists("ega_parameters.txt"))
            {
                return;
            }

            var params2 = new List<KeyValuePair<string, string>>();
            using (var sr = new StreamReader(_tacResult.GetStreamByName("ega_parameters.txt", FileMode.Open, FileAccess.Read)))
            {
                sr.ReadLine();
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (String.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    var items = line.Split('\t');
                    if (items.Length < 2)
                    {
                        continue;
                    }

                    if (String.IsNullOrEmpty(items[0]) || String.IsNullOrEmpty(items[1]))
                    {
                        continue;
                    }

                    params2.Add(new KeyValuePair<string, string>(items[0], items[1]));
                }
            }

            // The heading appears only if at least one pair survived. Each pair is still looked up
            // by key in Parameters, so a key unknown there is silently left out, even though the
            // file supplies its value.
            if (params2.Count > 0)
            {
                AddParagraph(doc, 0, "Exploratory Grouping Analysis Settings:", false, true, 13);

                foreach (var p in params2)
                {
                    this.AddAlgorithmParameter(doc, p.Key, true, p.Value);
                }
            }
        }

        /// <summary>
        /// Chooses which parameters to list. P-value cutoffs appear only when HasPValue is set, and
        /// the FDR or P variant is chosen by the matching UseFDR flag. Exon cutoffs appear only for
        /// Primary_Exon.
        /// </summary>
        private void AddExpressionSettings(FlowDocument doc, AnalysisType analysisType)
        {
            AddParagraph(doc, 0, "Expression Analysis Settings:", false, true, 13);

            var hasPValue = _tacResult.HasPValue;

            AddAlgorithmParameter(doc, "geneFCCutoff");
            if (hasPValue)
            {
                if (_tacResult.AlgorithmSetting.GeneUseFDR)
                {
                    AddAlgorithmParameter(doc, "geneFDRCutoff");
                }
                else
                {
                    AddAlgorithmParameter(doc, "genePCutoff");
                }
            }

            if (analysisType == AnalysisType.Primary_Exon)
            {
                AddAlgorithmParameter(doc, "exonSICutoff");

                if (hasPValue)
                {
                    if (_tacResult.AlgorithmSetting.ExonUseFDR)
                    {
                        AddAlgorithmParameter(doc, "exonFDRCutoff");
                    }
                    else
                    {
                        AddAlgorithmParameter(doc, "exonPCutoff");
                    }
                }
            }

            AddAlgorithmParameter(doc, "limma_anova_method");

            // The expression thresholds are listed only if a table named "tc_table" exists and has
            // at least one is-expressed column.
            var tcTable = _tacResult.TableManager.Tables.FirstOrDefault(t => t.TableName == "tc_table");
            if (tcTable != null && tcTable.Columns.Any(c => ColumnKeys_Analysis.Group_IsExpressed.IsExpressedColumn(c.ColumnID.ColumnKey)))
            {
                AddAlgorithmParameter(doc, "cond_percent_threshold");
                AddAlgorithmParameter(doc, "dabg_thresh");
            }

            if (analysisType == AnalysisType.Primary_Exon)
            {
                AddAlgorithmParameter(doc, "eventAlgorithmMethod");
                // Exon_Level_Algorithm_Only hides the pointer cutoff and
                // Transcript_Level_Algorithm_Only hides the score cutoff; any other option shows
                // both.
                if (_tacResult.AlgorithmSetting.EventAlgorithmOption != EventAlgorithmOption.Exon_Level_Algorithm_Only)
                {
                    AddAlgorithmParameter(doc, "eventPointerPCutoff");
                }
                if (_tacResult.AlgorithmSetting.EventAlgorithmOption != EventAlgorithmOption.Transcript_Level_Algorithm_Only)
                {
                    AddAlgorithmParameter(doc, "eventScoreCutoff");
                }
            }
        }

        /// <summary>
        /// A key missing from Parameters produces no line at all. AlgorithmSetting is non-null here
        /// because AddAlgorithmSettings returns early otherwise.
        /// </summary>
        private void AddAlgorithmParameter(FlowDocument doc, string parameterKey, bool addDot=true, string overrideValue=null)
        {
            if (_tacResult.AlgorithmSetting.Parameters.TryGetValue(parameterKey, out var p))
            {
                AddAlgorithmParameter(doc, p, addDot, overrideValue);
            }
        }

        private void AddAlgorithmParameter(FlowDocument doc, TACAlgorithmParameter p, bool addDot=true, string overrideValue=null)
        {
            // An override, as from the EGA file, replaces CurrentValue. Only parameters whose Type
            // is "float", in any case, are passed through the locale conversion.
            var value = overrideValue ?? p.CurrentValue;
            if (!string.IsNullOrEmpty(value) && "float".Equals(p.Type, StringComparison.OrdinalIgnoreCase))
            {
                value = Utils.ConvertFloat_EN_StringToCurrentLocale(value);
            }

            var paragraph = this.CreateParagraph(1);

            if (addDot)
            {
                paragraph.Inlines.Add(CreateRun(DOT, false, false, 13));
            }

            // A Name containing "{0}" is treated as a template, and the value run is placed after
            // each non-empty piece except the last. For example, "Keep {0} percent" splits into
            // "Keep " and " percent" and reads "Keep <value> percent". Unlike the plain form, the
            // value run is created with its third flag set.
            if (p.Name.Contains("{0}"))
            {
                var items = p.Name.Split(new [] {"{0}"}, StringSplitOptions.None);
                if (items.Length > 0)
                {
                    for (var i = 0; i < items.Length; ++i)
                    {
                        if (!string.IsNullOrEmpty(items[i]))
                        {
                            paragraph.Inlines.Add(CreateRun(items[i], false, false, 13));

                            if (i < items.Length - 1)
                            {
                                paragraph.Inlines.Add(CreateRun(value, false, true, 13));
                            }
                        }
                    }
                }
                else
                {
                    paragraph.Inlines.Add(CreateRun($"{p.Name}: ", false, false, 13));
                    paragraph.Inlines.Add(CreateRun(value, false, false, 13));
                }
            }
            else
            {
                // Names without a placeholder render as "Name: value", with the value in the same
                // style as the name.
                paragraph.Inlines.Add(CreateRun($"{p.Name}: ", false, false, 13));
                paragraph.Inlines.Add(CreateRun(value, false, false, 13));
            }

            doc.Blocks.Add(paragraph);
        }

        #endregion
    }
}
