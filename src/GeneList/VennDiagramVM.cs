/*
 * Builds the data for a Venn diagram of two or three selected gene lists, and lets the user turn
 * selected regions into a new gene list. Assigning SelectedGeneLists moves the Updated
 * subscriptions from the old lists to the new ones and reloads. Any later update to a selected
 * list also reloads. Load forms every non-empty combination of the lists. For each combination it
 * keeps the IDs found in all of its lists and in none of the others, keyed by joined group names
 * such as "AB". The view reads regions through the string indexer, and the create command merges
 * the IDs of the regions the user selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.GeneList;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.GeneList
{
    public class VennDiagramVM : DisposableVM
    {
        /// <summary>
        /// Orders region keys by length first and then by string comparison. Single-list keys
        /// therefore come before pairs, and pairs before the triple: A, B, C, AB, AC, BC, ABC.
        /// </summary>
        private class CustomComparer : IComparer<KeyValuePair<string, RegionVM>>
        {
            public int Compare(KeyValuePair<string, RegionVM> x, KeyValuePair<string, RegionVM> y)
            {
                if (x.Key.Length > y.Key.Length) return 1;
                if (x.Key.Length < y.Key.Length) return -1;
                return x.Key.CompareTo(y.Key);
            }
        }

        private const string SELECTION_MESSAGE = @"Select 2 or 3 gene lists to view venn diagram.";

        /// <summary>
        /// Starts as an empty array rather than null, so SelectionCount is 0 before any selection
        /// is made.
        /// </summary>
        private GeneListVM[] _selectedGeneLists = new GeneListVM[0];
        private int _totalCount;
        /// <summary>
        /// Replaced, not modified, on each load; the indexer always reads the current dictionary.
        /// </summary>
        private Dictionary<string, RegionVM> _regionDictionary = new Dictionary<string, RegionVM>();
        private string _message = SELECTION_MESSAGE;
        private readonly TACResult _tacResult;
        private FrameworkElement _view;

        public GeneListVM[] SelectedGeneLists
        {
            get { return _selectedGeneLists; }
            set
            {
                // Unsubscribes from the previous lists first, so a list dropped from the selection
                // no longer triggers reloads. A null value is accepted, as OnDispose relies on.
                if (_selectedGeneLists != null)
                {
                    foreach (GeneListVM selectedGeneList in _selectedGeneLists)
                    {
                        selectedGeneList.GeneList.Updated -= OnGeneListUpdated;
                    }
                }

                _selectedGeneLists = value;

                if (_selectedGeneLists != null)
                {
                    foreach (GeneListVM selectedGeneList in _selectedGeneLists)
                    {
                        selectedGeneList.GeneList.Updated += OnGeneListUpdated;
                    }
                }

                OnPropertyChanged(nameof(SelectedGeneLists));
                // SelectionCount and the group names are derived from the array, so they are
                // notified here before Load refreshes everything.
                OnPropertyChanged(nameof(SelectionCount), nameof(GroupName_A), nameof(GroupName_B), nameof(GroupName_C));

                Load();
            }
        }

        public int SelectionCount
        {
            // A null selection counts as zero.
            get { return SelectedGeneLists == null ? 0 : SelectedGeneLists.Length; }
        }

        public string GroupName_A
        {
            get { return GetGroupName(0); }
        }

        public string GroupName_B
        {
            get { return GetGroupName(1); }
        }

        public string GroupName_C
        {
            get { return GetGroupName(2); }
        }

        /// <summary>
        /// Returns the list name and, on a second line, its count with group separators, e.g.
        /// "Up\n1,234". It returns null for an index past the selection, so GroupName_C is null
        /// when only two lists are selected.
        /// </summary>
        private string GetGroupName(int index)
        {
            if (SelectedGeneLists != null && index >= 0 && index < SelectedGeneLists.Length)
            {
                GeneListVM gvm = SelectedGeneLists[index];
                return string.Format("{0}\n{1}", gvm.Name, gvm.Count.ToString("N0"));
            }
            return null;
        }

        public ICommand CreateGeneListCommand { get; private set; }

        public string Message
        {
            get { return _message; }
            private set { SetField(ref _message, value, nameof(Message)); }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                if (_totalCount == value) return;
                _totalCount = value;
                // TotalCountString is derived from TotalCount, so both are notified together.
                OnPropertyChanged(nameof(TotalCount), nameof(TotalCountString));
            }
        }

        public string TotalCountString
        {
            get { return TotalCount.ToString("N0"); }
        }

        public VennDiagramVM(TACResult tacResult)
        {
            _tacResult = tacResult;
            CreateGeneListCommand = new GenericCommand(CreateGeneList);
        }

        /// <summary>
        /// Any change to a selected list recomputes all regions from scratch.
        /// </summary>
        private void OnGeneListUpdated(TACResultGeneList geneList)
        {
            Load();
        }

        /// <summary>
        /// Created on first access and then reused; the view's DataContext is this instance.
        /// </summary>
        public FrameworkElement View
        {
            get
            {
                if (_view == null)
                {
                    _view = new VennDiagramView {DataContext = this};
                }
                return _view;
            }
        }

        private void CreateGeneList()
        {
            // Only regions marked through RegionVM.IsSelected are merged into the new list.
            RegionVM[] regions = _regionDictionary.Values.Where(r => r.IsSelected).ToArray();
            if (regions.Length == 0)
            {
                DialogService.Instance.ShowMessage(@"No region selected.");
                return;
            }

            string newListName;
            // If GetNewGeneListName returns false, the command ends without creating a list.
            if (!GeneListHelper.GetNewGeneListName(_tacResult, out newListName))
            {
                return;
            }

            _tacResult.TableManager.GetTableAccessor("tc_table");
            // A set is used so the new list holds each ID once.
            HashSet<int> distinctIds = new HashSet<int>();
            foreach (RegionVM region in regions)
            {
                foreach (int id in region.IDs)
                {
                    distinctIds.Add(id);
                }
            }

            _tacResult.GeneListManager.AddGeneList(newListName, distinctIds.ToArray());
        }

        /// <summary>
        /// Runs the whole computation for one selection. It returns the region map and, through
        /// totalCount, the number of distinct IDs across all the lists. Group names are written
        /// onto the GeneListVM objects first, because the region keys and the subset joins are
        /// built from them.
        /// </summary>
        private static Dictionary<string, RegionVM> OnLoad(GeneListVM[] selectedGeneLists, out int totalCount)
        {
            Dictionary<string, RegionVM> regionDictionary = new Dictionary<string, RegionVM>();
            List<GeneListVM[]> subsets = GenerateAllSubsets(selectedGeneLists);
            List<KeyValuePair<string, RegionVM>> equationRegionPairs = new List<KeyValuePair<string, RegionVM>>(subsets.Count);
            HashSet<int> distinctIDs = new HashSet<int>();

            // Names lists A to Z, then A2 to Z2 and so on. With the two or three lists Load
            // permits, the names are A, B and C.
            char groupName = 'A';
            int counter = 1;
            foreach (GeneListVM geneList in selectedGeneLists)
            {
                geneList.GroupName = counter == 1 ? groupName.ToString() : groupName.ToString() + counter;
                if (groupName++ == 'Z')
                {
                    groupName = 'A';
                    counter++;
                }

                foreach (int id in geneList.GetIDs())
                {
                    distinctIDs.Add(id);
                }
            }

            foreach (GeneListVM[] subset in subsets)
            {
                // The key is the group names concatenated in subset order; for example, the subset
                // of lists A and C gives "AC".
                equationRegionPairs.Add(new KeyValuePair<string, RegionVM>(string.Join("", subset.Select(s => s.GroupName)), GetRegion(distinctIDs, selectedGeneLists, subset)));
            }

            equationRegionPairs.Sort(new CustomComparer());
            foreach (KeyValuePair<string, RegionVM> pair in equationRegionPairs)
            {
                regionDictionary[pair.Key] = pair.Value;
            }

            // The union of all selected lists; every region's percentage uses this count as its
            // denominator.
            totalCount = distinctIDs.Count;
            return regionDictionary;
        }

        public RegionVM this[string regionKey]
        {
            get
            {
                RegionVM regionVM;
                if (_regionDictionary.TryGetValue(regionKey, out regionVM))
                    return regionVM;

                return null;
            }
        }

        /// <summary>
        /// Fewer than two or more than three lists clears the regions and shows the selection
        /// prompt instead of computing anything.
        /// </summary>
        private void Load()
        {
            // Cleared up front so that a successful load shows no message.
            Message = null;
            if (SelectedGeneLists == null || SelectionCount <= 1 || SelectionCount > 3)
            {
                _regionDictionary = new Dictionary<string, RegionVM>(0);
                Message = SELECTION_MESSAGE;
                // An empty property name tells WPF that every property changed, including the
                // indexer the region bindings use.
                OnPropertyChanged(string.Empty);
                return;
            }

            try
            {
                int totalCount;
                _regionDictionary = OnLoad(SelectedGeneLists, out totalCount);
                TotalCount = totalCount;
            }
            catch (Exception e)
            {
                // The regions from the previous load stay in place, because _regionDictionary is
                // only assigned after OnLoad returns. The error text is shown as the message.
                Message = "An error occurred while generating venn diagram: " + e.Message;
            }
            finally
            {
                // Runs on both success and failure, so the view refreshes either way.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Builds every non-empty subset and keeps the input order within each subset. For each
        /// element it adds the element alone, then a copy of each earlier subset with the element
        /// appended. For [A, B, C] this yields A, B, AB, C, AC, BC, ABC, which is 2^n - 1 subsets.
        /// </summary>
        private static List<T[]> GenerateAllSubsets<T>(T[] fullSet)
        {
            List<T[]> subsets = new List<T[]>();
            for (int i = 0; i < fullSet.Length; i++)
            {
                // The count is captured before adding, so subsets created in this pass are not
                // extended again in the same pass.
                var subsetCount = subsets.Count;

                subsets.Add(new[] { fullSet[i] });
                for (int j = 0; j < subsetCount; j++)
                {
                    T[] newSubset = new T[subsets[j].Length + 1];
                    subsets[j].CopyTo(newSubset, 0);
                    newSubset[newSubset.Length - 1] = fullSet[i];
                    subsets.Add(newSubset);
                }
            }
            return subsets;
        }

        /// <summary>
        /// Computes one Venn region: the IDs present in every list of listsToInclude and in no
        /// other selected list.
        /// </summary>
        private static RegionVM GetRegion(HashSet<int> distinctIDs, GeneListVM[] allGeneLists, GeneListVM[] listsToInclude)
        {
            List<HashSet<int>> listsToExclude = new List<HashSet<int>>();
            foreach (GeneListVM geneList in allGeneLists)
            {
                // Every selected list outside the subset becomes an exclusion set.
                if (listsToInclude.Contains(geneList)) continue;

                HashSet<int> ids = new HashSet<int>();
                foreach (int geneID in geneList.GetIDs())
                {
                    ids.Add(geneID);
                }

                listsToExclude.Add(ids);
            }

            List<HashSet<int>> includes = new List<HashSet<int>>();
            foreach (GeneListVM geneList in listsToInclude)
            {
                HashSet<int> ids = new HashSet<int>();
                foreach (int geneID in geneList.GetIDs())
                {
                    ids.Add(geneID);
                }

                includes.Add(ids);
            }

            HashSet<int> filteredIDs = new HashSet<int>();
            foreach (int geneID in distinctIDs)
            {
                if (InAllLists(includes, geneID))
                {
                    // For the subset of all lists there is nothing to exclude, so only the
                    // inclusion test applies.
                    if (listsToExclude.Count <= 0 || !InOneOfTheList(listsToExclude, geneID))
                    {
                        filteredIDs.Add(geneID);
                    }
                }
            }

            // The label is "Name Only" for a single list, or the names joined by ∩. The percentage
            // is the region size over all distinct IDs; for example, 25 of 200 gives 12.5. It
            // falls back to 0 when there are no IDs at all, which avoids dividing by zero.
            return new RegionVM(
                listsToInclude.Count() == 1 ? listsToInclude.First().Name + " Only" : string.Join(" ∩ ", listsToInclude.Select(l => l.Name)),
                distinctIDs.Count > 0 ? ((float) filteredIDs.Count/(float) distinctIDs.Count)*100.0f : 0.0f,
                filteredIDs);
        }

        /// <summary>
        /// Returns true for an empty collection of sets; GetRegion never passes one, because every
        /// subset has at least one list.
        /// </summary>
        private static bool InAllLists(List<HashSet<int>> lists, int id)
        {
            foreach (HashSet<int> list in lists)
            {
                if (!list.Contains(id))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when no sets are given.
        /// </summary>
        private static bool InOneOfTheList(List<HashSet<int>> lists, int id)
        {
            foreach (HashSet<int> list in lists)
            {
                if (list.Contains(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing SelectedGeneLists unsubscribes from every list's Updated event before the base
        /// disposal. The setter's Load then takes the empty-selection path.
        /// </summary>
        protected override void OnDispose()
        {
            SelectedGeneLists = null;
            base.OnDispose();
        }
    }
}
