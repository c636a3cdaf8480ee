/*
 * Builds the alternative-splicing part of a contrast summary document. GetSummaryData walks every
 * row of the full table, buckets it by its "Group" column value, counts total and filter-passing
 * rows per group, and sorts the groups by passed count. AddContentsToDoc writes the overall totals
 * from those groups, then adds a group table and pie chart when there is more than one group. It
 * then counts distinct event types over the filtered sub-rows of the rows in the table's current
 * collection and adds a second table and pie chart for them.
 */
using System.Collections.Generic;
using System.Linq;
using TACLibrary;
using TACLibrary.Table;
using TACResources.Table;
using TACResources.TextUtil;
using TACViewerLibrary.Graph.PieChart;

namespace TACViewerLibrary.Summary {

    public class AltSpliceSummaryData
    {
        /// <summary>
        /// True only with two or more groups. When there is no Group column a single unnamed group
        /// is built, so the group table and chart are skipped.
        /// </summary>
        public bool HasGroups { get { return Groups.Count > 1; } } 
        public List<AltSpliceGroupSummaryData> Groups { get; set; }
        public AltSpliceSummaryData() {
            Groups = new List<AltSpliceGroupSummaryData>();
        }
    }

    /// <summary>
    /// Counters filled by UpdateCounts, one per row. Name is null for the single group used when
    /// the table has no Group column.
    /// </summary>
    public class AltSpliceGroupSummaryData
    {
        public string Name { get; private set; }
        public int Total { get; set; }
        public int Passed { get; set; }

        public AltSpliceGroupSummaryData(string name) {
            Name = name;
        }

    }

    public class AltSpliceSummaryTabVM : ContrastSummaryTabVM {

        public AltSpliceSummaryTabVM(TACResult tacResult, TableVM table, ContrastSelectionVM contrastSelection) : base(tacResult, table, contrastSelection) { }

        protected override void AddContentsToDoc(System.Windows.Documents.FlowDocument doc, ContrastVM currentContrast)
        {
            var data = GetSummaryData(currentContrast);
            if (data == null) return;
            // Every row of FullCollection lands in exactly one group, so this sum is the number of
            // passed rows. For example, groups with 12 and 5 passed give 17.
            var passedFilter = 0;
            foreach(var g in data.Groups) passedFilter += g.Passed; 

            AddParagraph(doc, 0, "Total number of genes: " + _table.FullCollection.Length, underline: true, fontSize:14);
            // The percentage uses the full row count as its base, not the filtered collection.
            AddParagraph(doc, 1, DOT+string.Format("Genes passed filter criteria: {0} ({1})", passedFilter, GetPercentageString(passedFilter, _table.FullCollection.Length)), fontSize: 13);
            if (data.HasGroups) {
                //Create a table with names, passed & total gene event counts & generate graphs
                var tableData = new List<string[]> { new [] { "Group", "Total", "Passed Filter" } };
                foreach (var g in data.Groups) {
                    tableData.Add(new[] { g.Name, g.Total.ToString(), g.Passed.ToString() });
                }
                AddTable(doc, tableData, true, new [] {false, true, true});
                AddLineBreak(doc);
                //Create a pie chart for passed events
                var groupSlices = new List<PieSliceVM>(data.Groups.Count);
                var cnt = 0;
                // Colours follow list position after the descending sort, so the group with the
                // most passed rows always gets colour index 0.
                for(var i = 0; i < data.Groups.Count; i++) {
                    var g = data.Groups[i];
                    groupSlices.Add(new PieSliceVM(g.Name, g.Passed, TACResources.ResourceUtils.IndexToColor2(cnt++)));
                }
                var groupChart = new PieChartVM(null, groupSlices, 80);
                AddPieCharts(doc, new List<PieChartVM> {groupChart});
            }
            // The event section needs the sub-table and the algorithm settings, because the event
            // column keys are read from the settings.
            if(_table.SubTableAccessor!=null && _tacResult.AlgorithmSetting!=null) {
                string eventKey, eventExKey, eventIDKey;
                _tacResult.AlgorithmSetting.GetEventAlgorithmColumnKeys(out eventKey, out eventExKey, out eventIDKey);
                var eventDataTable = new Dictionary<string, int>();
                // The columns are looked up for the current contrast index and its inverse flag.
                // Either lookup may return null, and then the event section is skipped.
                var eventNameMapping = _table.SubTableAccessor.TryGetColumn<string>(new ColumnIdentifier(eventKey, currentContrast.ContrastIndex), currentContrast.Inverse);
                var eventIDMapping = _table.SubTableAccessor.TryGetColumn<int>(new ColumnIdentifier(eventIDKey, currentContrast.ContrastIndex), currentContrast.Inverse);
                if(eventNameMapping!=null && eventIDMapping!=null) {
                    foreach(RowVM collectionRow in _table.Collection) {
                        var rootRow = collectionRow as ParentRowVM;
                        if(rootRow==null) continue;
                        // The ID set is per parent row, so an event ID is counted at most once per
                        // parent even when several sub-rows share it. Negative IDs are ignored.
                        // For example, sub-rows with (name, ID) of (A,4), (A,4), (B,7) add 1 to A
                        // and 1 to B.
                        var idSet = new HashSet<int>();
                        foreach(var row in rootRow.FilteredSubRows) {
                            var subRow=(SubRow)row;
                            string eventName;
                            int eventID;
                            if (eventNameMapping.TryGetValue(subRow.RowIndex, out eventName) && eventIDMapping.TryGetValue(subRow.RowIndex, out eventID)) {
                                if(eventID<0 || idSet.Contains(eventID)) continue;
                                int count;
                                if(!eventDataTable.TryGetValue(eventName, out count)) {
                                    count = 0;
                                }
                                eventDataTable[eventName] = count+1;
                                idSet.Add(eventID);
                            }
                        }
                    }
                    if(eventDataTable.Count>0) {
                        // Event types are ordered by count, highest first. The "All" row is the
                        // sum of all per-type counts.
                        var stats = eventDataTable.OrderByDescending(e => e.Value).ToList();
                        var tableData = new List<string[]> { new [] { "Events", "Count" }, new[] { "All", (stats.Sum(kvp => kvp.Value)).ToString() } };
                        var pieSlices = new List<PieSliceVM>();
                        var cnt = 0;
                        foreach(var kvp in stats) {
                            tableData.Add(new [] { kvp.Key, kvp.Value.ToString() });
                            pieSlices.Add(new PieSliceVM(kvp.Key, kvp.Value, TACResources.ResourceUtils.IndexToColor2(cnt++)));
                        }
                        AddTable(doc, tableData, true, new [] {false, true});
                        AddLineBreak(doc);
                        var pieChart = new PieChartVM(null, pieSlices, 100);
                        AddPieCharts(doc, new List<PieChartVM> {pieChart});
                    }
                }
            }
        }

        /// <summary>
        /// Groups are created in first-seen order over the full collection and keyed by name. This
        /// means a name that repeats later reuses its existing counters.
        /// </summary>
        private AltSpliceSummaryData GetSummaryData(ContrastVM currentContrast) {
            var groupMapping = _table.TableAccessor.TryGetColumn<string>(new ColumnIdentifier("Group"), currentContrast.Inverse);
            var data = new AltSpliceSummaryData();
            if(groupMapping!=null) {
                var dic = new Dictionary<string, AltSpliceGroupSummaryData>();
                foreach(var row in _table.FullCollection) {
                    var groupName = groupMapping.GetValue(row.RowIndex);
                    // Rows with a null or empty group value are pooled under "Other".
                    if(string.IsNullOrEmpty(groupName)) groupName = "Other";
                    AltSpliceGroupSummaryData groupData;
                    if(!dic.TryGetValue(groupName, out groupData)) {
                        groupData = new AltSpliceGroupSummaryData(groupName);
                        data.Groups.Add(groupData);
                        dic[groupName] = groupData;
                    }
                    UpdateCounts(groupData, row);
                }
            }
            else {
                var groupData = new AltSpliceGroupSummaryData(null);
                foreach(var row in _table.FullCollection) UpdateCounts(groupData, row);
                data.Groups.Add(groupData);
            }
            // OrderByDescending is a stable sort, so groups with equal passed counts keep their
            // first-seen order.
            data.Groups = data.Groups.OrderByDescending(g => g.Passed).ToList();

            return data;
        }

        private void UpdateCounts(AltSpliceGroupSummaryData group, RowVM row) {
            group.Total++;
            if(row.PassedFilter) group.Passed++;
        }

    }
}
