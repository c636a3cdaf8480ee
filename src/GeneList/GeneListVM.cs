using TACLibrary;
using TACLibrary.GeneList;
using TACResources.ViewModels;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// A gene list view model
    /// </summary>
    public class GeneListVM : DisposableVM
    {
        bool _isSelected;

        /// <summary>
        /// Gets the underlying gene list
        /// </summary>
        public TACResultGeneList GeneList { get; private set; } // should only be used by GeneListTabVM

        /// <summary>
        /// Gets the name of the gene list
        /// </summary>
        public string Name
        {
            get { return GeneList.Info.Name; }
        }

        /// <summary>
        /// Gets the count of the gene list
        /// </summary>
        public int Count { get { return GeneList.Info.Count; } }

        /// <summary>
        /// Gets or sets the group name.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Get or sets whether it is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Creates a new instance of GeneListVM
        /// </summary>
        /// <param name="geneList">The underlying gene list</param>
        public GeneListVM(TACResultGeneList geneList)
        {
            this.GeneList = geneList;
            // This subscription keeps the view model alive as long as the list; OnDispose removes
            // it.
            this.GeneList.Updated += GeneList_Updated;
        }

        void GeneList_Updated(TACResultGeneList gl)
        {
            // A rename or update can change both the name and the count, so both are raised
            // together.
            OnPropertyChanged("Name", "Count", "Default");
        }

        /// <summary>
        /// Gets ids
        /// </summary>
        /// <returns></returns>
        public int[] GetIDs()
        {
            return GeneList.GetRows();
        }

        protected override void OnDispose()
        {
            // The handler is removed only once, even if Dispose is called more than once.
            if (!this.Disposed)
            {
                this.GeneList.Updated -= GeneList_Updated;
            }
            base.OnDispose();
        }
    }
}
