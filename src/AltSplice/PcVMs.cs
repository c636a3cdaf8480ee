using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;


using HelixToolkit.Wpf;

using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;

using TACResources;
using TACResources.ViewModels;
using TACResources.Table;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// data structure define the location and width (in view)
    /// </summary>
    public struct LocationInfo
    {
        /// <summary>
        /// x location in main viewer location
        /// </summary>
        public double X;
        /// <summary>
        /// width in main viewer location
        /// </summary>
        public double Width;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="width">width</param>
        public LocationInfo(double x, double width)
        {
            X = x;
            Width = width;
        }
    }

    /// <summary>
    /// The struct to store the junction edge point
    /// </summary>
    internal struct JunctionEdge
    {
        /// <summary>
        /// The 1st edge point
        /// </summary>
        public readonly System.Windows.Point P1;
        /// <summary>
        /// The 2nd edge point
        /// </summary>
        public readonly System.Windows.Point P2;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p1">1st point</param>
        /// <param name="p2">2nd point</param>
        public JunctionEdge(System.Windows.Point p1, System.Windows.Point p2)
        {
            P1 = p1;
            P2 = p2;
        }
    }

    /// <summary>
    /// View Model for 2D VM for PSR Cluster
    /// </summary>
    public class PsrClusterVM : BaseVM
    {
        #region Private Fields
        /// <summary>
        /// The column which contains splicing index
        /// </summary>
        private ITableColumn<float> _splicingIndexColumn;
        /// <summary>
        /// The column which contains adjusted pValues (False Discovery Rate)
        /// </summary>
        private ITableColumn<float> _adjustedPValueColumn;
        /// <summary>
        /// The column which contains pValues
        /// </summary>
        private ITableColumn<float> _pValueColumn;
        /// <summary>
        /// The columns which contains average signals for each conditions.
        /// </summary>
        private ITableColumn<float>[] _avgColumns;
        /// <summary>
        /// The columns which contains normalized signals for each conditions. 
        /// </summary>
        private ITableColumn<float>[] _normalizedAvgColumns;
        /// <summary>
        /// The columns which contains IsExpressed for each conditions.
        /// </summary>
        private ITableColumn<bool>[] _isExpressedColumns;
        /// <summary>
        /// The column which contains the event name
        /// </summary>
        private ITableColumn<string> _eventNameColumn;
        /// <summary>
        /// The column which contains the event score
        /// </summary>
        private ITableColumn<float> _eventScoreColumn;
        /// <summary>
        /// The table column string to identify the event name colum
        /// </summary>
        private readonly string _eventNameColKey;
        /// <summary>
        /// The table column string to identify the event score column
        /// </summary>
        private readonly string _eventScoreColKey;
        /// <summary>
        /// The table column string to identify the event id column
        /// </summary>
        private readonly string _eventIDColKey;
        /// <summary>
        /// The Data Table view model
        /// </summary>
        private readonly AltSpliceTableVM _table;
        /// <summary>
        /// The CurrentContrast view model where the <see cref="ContrastVM.ContrastIndex"/> and <see cref="ContrastVM.Inverse"/> is used to 
        /// identifiy the <see cref="ITableColumn{T}"/> from <see cref="AltSpliceTableVM.TableAccessor"/>
        /// </summary>
        private ContrastVM _currentContrast;
        #endregion

        #region Public Fields
        /// <summary>
        /// The collection of Psrs view model
        /// </summary>
        public List<PsrVM> Psrs { get; private set; }
        /// <summary>
        /// The collection of Junctions view model
        /// </summary>
        public List<JucVM> Junctions { get; private set; }
        /// <summary>
        /// The length of structure view model/the very right point of all psrs and junctions
        /// </summary>
        public readonly long StructureWidth;
        /// <summary>
        /// The length of all <see cref="PsrVM"/> when the truncated view is used.
        /// </summary>
        public readonly long TruncateWidth;

        /// <summary>
        /// The UI level has to register to this event to update the data when PsrCluster Collecton is changed
        /// </summary>
        public event Action SelectionChanged;

        /// <summary>
        /// The list of selected items
        /// </summary>
        private readonly List<ProbesetVM> _selectedItems = new List<ProbesetVM>();
        /// <summary>
        /// The selected items in this cluster
        /// </summary>
        public List<ProbesetVM> SelectedItems
        {
            get { return _selectedItems; }
        }

        /// <summary>
        /// The highlighted item in this cluster
        /// </summary>
        public ProbesetVM HighlightedItem { get; private set; }

        /// <summary>
        /// The row index of the gene in the table
        /// </summary>
        public int TCRowIndex
        {
            get { return this.GeneInfo.TCRowIndex; }
        }

        /// <summary>
        /// The genomic position of the gene
        /// </summary>
        public GenomicPosition Position
        {
            get { return this.GeneInfo.Position; }
        }

        /// <summary>
        /// The strand of the gene
        /// </summary>
        public Strand Strand
        {
            get { return this.GeneInfo.Strand; }
        }

        /// <summary>
        /// The gene for the PsrCluster
        /// </summary>
        public GeneInfo GeneInfo { get; private set; }

        /// <summary>
        /// The column which contains the event name
        /// </summary>
        public ITableColumn<string> EventNameColumn
        {
            get { return _eventNameColumn; }
        }

        /// <summary>
        /// The column which contains the event score
        /// </summary>
        public ITableColumn<float> EventScoreColumn
        {
            get { return _eventScoreColumn; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The CurrentContrast view model where the <see cref="ContrastVM.ContrastIndex"/> and <see cref="ContrastVM.Inverse"/> is used to 
        /// identifiy the <see cref="ITableColumn{T}"/> from <see cref="AltSpliceTableVM.TableAccessor"/>. By implementation, if anytime when CurrentContrast is changed, 
        /// return values from TryGetValue should also be changed. However, we does not keep a copy (performance is good, size is not optimal) of the data from the <see cref="ITableColumn{T}"/> at each <see cref="ProbesetVM.RowIndex"/> in the <see cref="ProbesetVM"/>.
        /// This is the reason to implement TryGetValue with CurrentContrast version.
        /// </summary>
        public ContrastVM CurrentContrast
        {
            get { return _currentContrast; }
            set
            {
                _currentContrast = value;
                OnPropertyChanged("CurrentContrast");
                OnCurrentContrastChanged();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Construct a PSR Cluster View Models
        /// </summary>
        /// <param name="psrCluster">The PsrCluster to wrap upon</param>
        /// <param name="geneInfo">The gene for teh PsrCluster</param>
        /// <param name="table">The Data Table view model</param>
        /// <param name="truncatedRegions">The truncated regions in the viewer</param>
        /// <param name="currentContrast">The current CurrentContrast view model</param>
        /// <param name="tacResult">TAC Result</param>
        public PsrClusterVM(PsrCluster psrCluster, GeneInfo geneInfo, AltSpliceTableVM table, List<GenomicPosition> truncatedRegions, ContrastVM currentContrast, TACResult tacResult)
        {
            // The three event column keys come from the algorithm setting, so the event name and
            // score columns differ by algorithm; this must run before LoadColumns, which reads
            // them.
            tacResult.AlgorithmSetting.GetEventAlgorithmColumnKeys(out _eventNameColKey, out _eventScoreColKey, out _eventIDColKey);
            _table = table;
            _currentContrast = currentContrast;
            this.Psrs = new List<PsrVM>();
            this.Junctions = new List<JucVM>();

            this.GeneInfo = geneInfo;

            long psrLocation = 0;
            PsrVM prePsr = null;

            var genomePosition = psrCluster.Position;
            // TruncatedView width is the cluster length minus every truncated region. For example,
            // a 10000 long cluster with regions of 3000 and 1500 gives 5500.
            this.TruncateWidth = genomePosition.Length;
            foreach (var region in truncatedRegions)
            {
                this.TruncateWidth -= (region.End - region.Start); //if the Intron Bioregion is turned on, the TruncateWidth should be re-defined
            }

            // CryptScore PSRs are dropped before indexing, so Index values are dense over the
            // displayed PSRs only and never count a hidden one.
            var sortedPsrs = psrCluster.Psrs.Where(p => p.Type != PsrType.CryptScore).ToList(); // filter out the CryptScore. It does not make any sense to display.
            sortedPsrs.Sort();
            if (psrCluster.Strand == Strand.Minus)
            {
                // On the minus strand the order is reversed so that Index 0 is the 5' end and the
                // structure reads left to right in transcript direction.
                sortedPsrs.Reverse(); // when the psr is in the minus strand, reverse it.
            }

            // set the index for each psr for sorting purpose when displaying then. 
            for (int i = 0; i < sortedPsrs.Count; i++)
            {
                // Index is the display order, and junction layout below depends on it: junctions
                // are normalized so LeftPsr.Index is less than RightPsr.Index, and their span is
                // the difference of the two indices.
                sortedPsrs[i].Index = i;
            }

            // Columns must be loaded before UpdateData at the end of the constructor; LoadColumns
            // reads CurrentContrast, which is already set from the argument.
            this.LoadColumns();

            // build 2D data
            foreach (Psr psr in sortedPsrs)
            {
                var truncatPosition = psr.Position.Start;

                foreach (var region in truncatedRegions)
                {
                    // Only regions that end before this PSR starts shift it left. A region that
                    // overlaps the PSR is not subtracted.
                    if (psr.Position.Start > region.End)
                        truncatPosition -= (region.End - region.Start);
                }
                // This makes the truncated position relative to the cluster start, so the first
                // displayed base is 0.
                truncatPosition -= psrCluster.Position.Start;

                long width;
                long xCoordinate;
                if (psrCluster.Strand == Strand.Minus)
                {
                    // This mirrors the position within TruncateWidth for the minus strand. For
                    // example, with TruncateWidth 500, a relative start of 100 and a length of 50,
                    // the result is -(100+50-500)-1 = 349.
                    truncatPosition = -(truncatPosition + psr.Position.End - psr.Position.Start - TruncateWidth) - 1;
                    // On the minus strand, x is measured back from the cluster end, so it is 0 for
                    // a PSR ending at the cluster end.
                    xCoordinate = -(psr.Position.End - psrCluster.Position.End);
                }
                else
                {
                    xCoordinate = psr.Position.Start - psrCluster.Position.Start;
                }

                // In StructureView each PSR gets a fixed slot regardless of its genomic length. A
                // splice junction PSR takes 20 and any other takes 100, plus a 20 gap when the
                // previous PSR is not directly adjacent.
                if (prePsr != null)
                {
                    var innerWidth = prePsr.Type == PsrType.SpliceJunction ? 20 : 100;
                    // Adjacency is strand dependent because minus strand PSRs arrive in descending
                    // genomic order.
                    if (psrCluster.Strand == Strand.Plus && psr.Position.Start - prePsr.Position.End == 1)
                        psrLocation += innerWidth;
                    else if (psrCluster.Strand == Strand.Minus && prePsr.Position.Start - psr.Position.End == 1)
                        psrLocation += innerWidth;
                    else
                        psrLocation += innerWidth + 20;
                }

                RowVM psrRv = null;
                // This is a linear scan per PSR over the whole table, matched by trimmed ID. If
                // nothing matches, psrRv stays null, and the VM is still added.
                foreach (var rowVM in table.FullCollection)
                {
                    if (Utils.GetTrimmedID(rowVM.ID) == psr.ID)
                    {
                        psrRv = rowVM;
                        break;
                    }
                }
                var psrVm = new PsrVM(psr, psrRv, psr.Index, xCoordinate, truncatPosition, psrLocation);
                this.Psrs.Add(psrVm);
                prePsr = psrVm;
            }

            var lastx = 0;
            if (prePsr != null)
            {
                // This adds the width of the last slot so that StructureWidth reaches the right
                // edge of the final PSR.
                lastx = prePsr.Type == PsrType.SpliceJunction ? 20 : 100;
            }

            this.StructureWidth = psrLocation + lastx;

            // build junctions
            foreach (Junction juction in psrCluster.Junctions)
            {
                // Junctions missing either end PSR cannot be drawn and are skipped.
                if (juction.PSR_5 == null || juction.PSR_3 == null)
                    continue;
                // find the psr
                PsrVM leftPsr = null;
                PsrVM rightPsr = null;
                foreach (PsrVM psr in Psrs)
                {
                    if (juction.PSR_3.ID == psr.PsrID)
                        rightPsr = psr;
                    else if (juction.PSR_5.ID == psr.PsrID)
                        leftPsr = psr;
                    // The loop stops early once both ends are found. If either end was filtered
                    // out as CryptScore, the junction is dropped below.
                    if (leftPsr != null && rightPsr != null) break;
                }
                if (leftPsr != null && rightPsr != null)
                {
                    // This puts the ends in display order so that the span is positive on either
                    // strand.
                    if (leftPsr.Index > rightPsr.Index)
                    {
                        var a = leftPsr;
                        leftPsr = rightPsr;
                        rightPsr = a;
                    }
                    var len = rightPsr.Index - leftPsr.Index;
                    int yOffset;
                    // Adjacent PSRs get a junction drawn below (yOffset 1). Longer spans arc
                    // above, one level higher per skipped PSR, capped at -4. For example, a span
                    // of 7 is clamped to 5, giving -4.
                    if (len == 1)
                    {
                        yOffset = 1;
                    }
                    else
                    {
                        if (len > 5) len = 5;
                        yOffset = -(len - 1);
                    }

                    RowVM jucRv = null;
                    foreach (var rowVM in table.FullCollection)
                    {
                        if (Utils.GetTrimmedID(rowVM.ID) == juction.ID)
                        {
                            jucRv = rowVM;
                            break;
                        }
                    }
                    var juc = new JucVM(juction, yOffset, jucRv, leftPsr, rightPsr);
                    Junctions.Add(juc);
                }
            }

            // sort the Junctions 
            Junctions = Junctions.OrderBy(j => j.LeftPsr.Index).ToList();

            // move up the junction
            foreach (JucVM jucVM in Junctions.Where(j => j.YIndex < -1).OrderByDescending(j => j.YIndex).ToArray())
            {
                var leftIndex = jucVM.LeftPsr.Index;
                var rightIndex = jucVM.RightPsr.Index;
                int? yIndex = null;
                for (int i = -1; i > -5; i--)
                {
                    if (!Junctions.Any(j => (j != jucVM) && j.YIndex == i && j.LeftPsr.Index >= leftIndex && j.RightPsr.Index <= rightIndex))
                    {
                        yIndex = i;
                        break;
                    }
                }
                // If every level is occupied, the junction keeps its original offset.
                if (yIndex != null)
                    jucVM.YIndex = yIndex.Value;
            }
            this.UpdateData();
        }

        /// <summary>
        /// Handling the event from CurrentContrast when it is changed. Such as when the sub-conditions is changed in the <see cref="ModeSelect"/> Window.
        /// </summary>
        private void OnCurrentContrastChanged()
        {
            // Columns are resolved per contrast index and inverse flag, so they must be reloaded
            // before values are re-read.
            this.LoadColumns();
            this.UpdateData();
        }

        /// <summary>
        /// return appropriate width based on the request viewmode
        /// </summary>
        /// <param name="viewMode"></param>
        /// <returns></returns>
        public long GetLength(GenomicViewMode viewMode)
        {
            switch (viewMode)
            {
                case GenomicViewMode.StructureView:
                    return StructureWidth;
                case GenomicViewMode.GenomicView:
                    return Position.Length;
                case GenomicViewMode.TruncatedView:
                    return TruncateWidth;
                default:
                    // Any new GenomicViewMode must be added here, or it throws.
                    throw new NotSupportedException(string.Format("The viewMode {0} is not supported.", viewMode));
            }
        }

        /// <summary>
        /// Load columns when the GeneInfo is set.
        /// </summary>
        private void LoadColumns()
        {
            int? index = null;
            var inverse = false;
            if (this.CurrentContrast != null)
            {
                index = this.CurrentContrast.ContrastIndex;
                inverse = this.CurrentContrast.Inverse;
            }
            // A null contrast index still queries these columns. TryGetColumn may return null, and
            // readers treat that as NaN.
            _splicingIndexColumn = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier("splice_index_as", index), inverse);
            _adjustedPValueColumn = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier("contrast_pval_adj_as", index), inverse);
            _pValueColumn = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier("contrast_pval_as", index), inverse);

            // Group columns depend on the subgroup count, so with no contrast they are null and
            // the probeset signal arrays become null too.
            if (this.CurrentContrast == null)
            {
                _avgColumns = null;
                _normalizedAvgColumns = null;
                _isExpressedColumns = null;
            }
            else
            {
                var subGroupCount = this.CurrentContrast.SubGroupCount;
                _avgColumns = new ITableColumn<float>[subGroupCount];
                _normalizedAvgColumns = new ITableColumn<float>[subGroupCount];
                _isExpressedColumns = new ITableColumn<bool>[subGroupCount];

                for (int i = 0; i < subGroupCount; i++)
                {
                    _avgColumns[i] = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier(ColumnKeys_Analysis.Group_Avg.FormatKey(i, true), index), inverse);
                    _normalizedAvgColumns[i] = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier(ColumnKeys_Analysis.Group_Normalized.FormatKey(i, true), index), inverse);
                    _isExpressedColumns[i] = _table.TableAccessor.TryGetColumn<bool>(new ColumnIdentifier(ColumnKeys_Analysis.Group_IsExpressed.FormatKey(i, true), index), inverse);
                }
            }

            _eventNameColumn = _table.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(_eventNameColKey, index), inverse);
            _eventScoreColumn = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier(_eventScoreColKey, index), inverse);
        }

        /// <summary>
        /// Update data when the CurrentContrast or CurrentSubConditions is changed.
        /// </summary>
        public void UpdateData()
        {
            this.Psrs.ForEach(p => UpdateProbesetData(p));
            this.Junctions.ForEach(j => UpdateProbesetData(j));
            // RefreshFlag is incremented only to raise PropertyChanged so that bindings redraw;
            // its value has no meaning.
            this.RefreshFlag++;
        }

        /// <summary>
        /// update the data in the probeset vms.
        /// </summary>
        /// <param name="probesetVM"></param>
        private void UpdateProbesetData(ProbesetVM probesetVM)
        {
            // Probesets without a table row get NaN or null for every field, and the tooltip shows
            // "No Data" for them.
            if (!probesetVM.HasData)
            {
                probesetVM.SplicingIndex = float.NaN;
                probesetVM.PValue = float.NaN;
                probesetVM.FDRPValue = float.NaN;
                probesetVM.Signals = null;
                probesetVM.NormalizedSignals = null;
                probesetVM.IsExpressedValues = null;
                probesetVM.SplicingIndex_String = null;
                probesetVM.Signal_Strings = null;
                probesetVM.EventName = null;
                probesetVM.EventScore = float.NaN;
                return;
            }

            float val;
            // A missing column and a missing value are treated the same way, as NaN.
            if (_splicingIndexColumn == null || !_splicingIndexColumn.TryGetValue(probesetVM.RowIndex, out val))
                val = float.NaN;
            probesetVM.SplicingIndex = val;

            if (_pValueColumn == null || !_pValueColumn.TryGetValue(probesetVM.RowIndex, out val))
                val = float.NaN;
            probesetVM.PValue = val;

            if (_adjustedPValueColumn == null || !_adjustedPValueColumn.TryGetValue(probesetVM.RowIndex, out val))
                val = float.NaN;
            probesetVM.FDRPValue = val;

            probesetVM.Signals = GetValuesFromCol(_avgColumns, probesetVM.RowIndex, float.NaN);
            probesetVM.NormalizedSignals = GetValuesFromCol(_normalizedAvgColumns, probesetVM.RowIndex, float.NaN);
            probesetVM.IsExpressedValues = GetValuesFromCol(_isExpressedColumns, probesetVM.RowIndex, false);

            probesetVM.SplicingIndex_String = this.ConvertToString(probesetVM.SplicingIndex);
            probesetVM.Signal_Strings = this.ConvertToString(probesetVM.Signals);

            string eventName;
            // EventName is left unchanged when the lookup fails, unlike the other fields, which
            // are reset.
            if (_eventNameColumn != null && _eventNameColumn.TryGetValue(probesetVM.RowIndex, out eventName))
                probesetVM.EventName = eventName;
            probesetVM.EventScore = _eventScoreColumn == null ? float.NaN : _eventScoreColumn.GetValue(probesetVM.RowIndex, float.NaN);
        }

        /// <summary>
        /// Helper method to extract values from an array of <see cref="ITableColumn{T}"/>
        /// If any column is null or TryGetValue fails, it returns the default value.
        /// </summary>
        /// <typeparam name="T">The type in the <see cref="ITableColumn{T}"/></typeparam>
        /// <param name="cols">The array of <see cref="ITableColumn{T}"/> to extract data</param>
        /// <param name="rowIndex">The row index to extraxt data</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>An array containing data. The length should match the length of parameter <paramref name="cols"/></returns>
        private T[] GetValuesFromCol<T>(ITableColumn<T>[] cols, int rowIndex, T defaultValue)
        {
            // A null array stays null and is not turned into empty, so callers can tell "no
            // contrast" from "no subgroups".
            if (cols == null) return null;
            var values = new T[cols.Length];
            for (int i = 0; i < cols.Length; i++)
            {
                T value;
                if (cols[i] == null || !cols[i].TryGetValue(rowIndex, out value))
                    value = defaultValue;
                values[i] = value;
            }
            return values;
        }

        /// <summary>
        /// Helper method to convert a float array to a string array
        /// </summary>
        /// <param name="values">The float array to convert</param>
        /// <returns>An string array, the length should equals the length of float array</returns>
        private string[] ConvertToString(float[] values)
        {
            if (values == null) return null;
            var ans = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                ans[i] = ConvertToString(values[i]);
            }
            return ans;
        }

        /// <summary>
        /// Helper method to convert a float value to string
        /// </summary>
        /// <param name="f">the float value to convert</param>
        /// <returns>a a string converted</returns>
        private string ConvertToString(float f)
        {
            return Utils.RoundFloatToString(f);
        }

        /// <summary>
        /// Link to UCSC website based on the current strand, chromosome, and input position
        /// </summary>
        /// <param name="position">The position to link</param>
        public void LinkToUCSC(GenomicPosition position)
        {
            string error;
            if (!ExternalLinkHelper.LinkToUCSC(this.GeneInfo.GenomeVersion, this.GeneInfo.Chromosome, position, out error))
            {
                DialogService.Instance.ShowMessage(error);
            }
        }

        /// <summary>
        /// Link to ENSEMBL website based on the current strand, chromosome, and input position
        /// </summary>
        /// <param name="position">The position to link</param>
        public void LinkToEnsembl(GenomicPosition position)
        {
            string error;
            if (!ExternalLinkHelper.LinkToEnsembl(this.GeneInfo.GenomeVersion, this.GeneInfo.Chromosome, position, out error))
            {
                DialogService.Instance.ShowMessage(error);
            }
        }

        /// <summary>
        /// Select the item with the matching Row Index
        /// </summary>
        /// <param name="selectedItems">A collection of selected items. WARNING: The <see cref="TACLibrary.Table.ITable"/> is NOT updated. It requires delay loading again.
        /// Please make sure the selected items from table is not change at all.</param>
        public void Select(IEnumerable<ProbesetVM> selectedItems)
        {
            // clear the selection
            if (_selectedItems.Count > 0)
            {
                // Previously selected items are unflagged first. An item that appears again in the
                // new set is then re-added, because its flag is false at that point.
                foreach (var item in _selectedItems)
                {
                    item.IsSelected = false;
                }
                _selectedItems.Clear();
            }

            // select the items
            foreach (var item in selectedItems)
            {
                // This skips duplicates within selectedItems, since the first occurrence already
                // set IsSelected.
                if (item.IsSelected) continue;
                item.IsSelected = true;
                _selectedItems.Add(item);
            }

            // refresh 
            this.SelectionRefreshFlag++;
            this.SelectionAndHighlightRefreshFlag++;

            // trigger the event to notify the UI layer to update
            if (SelectionChanged != null) SelectionChanged.Invoke();
        }

        /// <summary>
        /// clear selection
        /// </summary>
        public void ClearSelection()
        {
            if (_selectedItems.Count > 0)
            {
                foreach (var item in _selectedItems)
                {
                    item.IsSelected = false;
                }
                _selectedItems.Clear();
                // refresh 
                this.SelectionRefreshFlag++;
                this.SelectionAndHighlightRefreshFlag++;
                // trigger the event to notify the UI layer to update
                if (SelectionChanged != null) SelectionChanged.Invoke();
            }
        }

        /// <summary>
        /// backing field of SelectionRefreshFlag property
        /// </summary>
        private int _selectionRefreshFlag = 0;
        /// <summary>
        /// A flag object to be incremented to trigger binding refreh the UI.
        /// After the selection state of container obect is changed, call this method
        /// </summary>
        public int SelectionRefreshFlag
        {
            get { return _selectionRefreshFlag; }
            private set
            {
                _selectionRefreshFlag = value;
                OnPropertyChanged("SelectionRefreshFlag");
            }
        }
        /// <summary>
        /// backing field of SelectionAndHighlightRefreshFlag property
        /// </summary>
        private int _selectionAndHighlightRefreshFlag = 0;
        /// <summary>
        /// A flag object to be incremented to trigger binding refreh the UI.
        /// After the highlighted state of container obect is changed, call this method
        /// </summary>
        public int SelectionAndHighlightRefreshFlag
        {
            get { return _selectionAndHighlightRefreshFlag; }
            private set
            {
                _selectionAndHighlightRefreshFlag = value;
                OnPropertyChanged("SelectionAndHighlightRefreshFlag");
            }
        }

        /// <summary>
        /// Highlight one itme with input parameter row index
        /// </summary>
        /// <param name="highlightedItem">the row index to highlight</param>
        public void Highlight(ProbesetVM highlightedItem)
        {
            // Setting the same item or null still bumps the flag; use ClearHighlight to avoid a
            // refresh when nothing is highlighted.
            this.HighlightedItem = highlightedItem;
            this.SelectionAndHighlightRefreshFlag++;
        }

        /// <summary>
        /// clear highlight
        /// </summary>
        public void ClearHighlight()
        {
            if (this.HighlightedItem != null)
            {
                this.HighlightedItem = null;
                this.SelectionAndHighlightRefreshFlag++;
            }
        }

        /// <summary>
        /// backing field of RefreshFlag property
        /// </summary>
        private int _refreshFlag;
        /// <summary>
        /// When the display mode is changed or the selection state is changed, this flag should be incremented.
        /// </summary>
        public int RefreshFlag
        {
            get { return _refreshFlag; }
            set
            {
                _refreshFlag = value;
                OnPropertyChanged("RefreshFlag");
            }
        }
        /// <summary>
        /// Copy the sequence of the probeset
        /// </summary>
        /// <param name="id">the id of the psr/junc</param>
        /// <param name="position">the genomic position</param>
        public void CopySequence(string id, GenomicPosition position)
        {
            string error;
            try
            {
                string sequence;
                // Fetching the sequence uses the configured web client and may fail or throw. Both
                // cases end with error shown in a dialog, and the clipboard is left untouched.
                if (ExternalLinkHelper.GetSequence(this.GeneInfo.Chromosome, this.GeneInfo.GenomeVersion, Strand, position.Start, position.End,
                    ConfigService.Instance.GetWebClient(), out sequence, out error))
                {
                    ResourceUtils.SetClipboardText(ExternalLinkHelper.FormatFASTAString(id, sequence, this.GeneInfo.GenomeVersion, this.GeneInfo.GeneSymbol), true);
                }
            }
            catch(Exception e)
            {
                error = e.Message;
            }
            if (!string.IsNullOrEmpty(error)) DialogService.Instance.ShowMessage(error);
        }
        /// <summary>
        /// Copy the m-RNA sequence of the probeset
        /// </summary>
        /// <param name="id">the id of the psr/junc</param>
        /// <param name="position">the genomic position</param>
        public void CopymRNASequence(string id, GenomicPosition position)
        {
            string error;
            try
            {
                string sequence;
                // This is the same flow as CopySequence, but it requests the mRNA sequence.
                if (ExternalLinkHelper.GetmRNASequence(this.GeneInfo.Chromosome, this.GeneInfo.GenomeVersion, Strand, position.Start, position.End,
                    ConfigService.Instance.GetWebClient(), out sequence, out error))
                {
                    ResourceUtils.SetClipboardText(ExternalLinkHelper.FormatFASTAString(id, sequence, this.GeneInfo.GenomeVersion, this.GeneInfo.GeneSymbol), true);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (!string.IsNullOrEmpty(error)) DialogService.Instance.ShowMessage(error);
        }
        #endregion
    }
}
