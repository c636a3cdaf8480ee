using System;
using System.Collections.Generic;
using TACLibrary;
using TACLibrary.GeneList;
using TACResources.ViewModels;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// A region
    /// </summary>
    public class RegionVM : BaseVM
    {
        bool _isSelected;
        /// <summary>
        /// Gets or sets whether the region is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetField(ref _isSelected, value, "IsSelected");
            }
        }

        /// <summary>
        /// Gets the name of the region
        /// </summary>
        public string RegionName { get; private set; }

        /// <summary>
        /// Gets the percentage of the region
        /// </summary>
        public float Percentage { get; private set; }

        /// <summary>
        /// Gets the count of the region
        /// </summary>
        public int Count { get { return IDs.Count; } }

        /// <summary>
        /// Gets a string of the count
        /// </summary>
        public string CountString { get { return Count.ToString("N0"); } }

        /// <summary>
        /// Gets the corresponding Id of the region
        /// </summary>
        public HashSet<int> IDs { get; private set; }

        /// <summary>
        /// Gets a string of the percentage with "%" (e.g. 99.9% or <0.1%)
        /// </summary>
        public string PercentageString { get; private set; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="regionName"></param>
        /// <param name="percentage"></param>
        /// <param name="ids"></param>
        public RegionVM(string regionName, float percentage, HashSet<int> ids)
        {
            this.RegionName = regionName;
            this.Percentage = percentage;
            // Values above 1 are shown with one decimal, for example 42.26 becomes "42.3%". Values
            // of 1 or less use Utils.RoundFloatToString, which the PercentageString documentation
            // pairs with forms such as "<0.1%".
            if (percentage > 1)
            {
                this.PercentageString = Math.Round(percentage, 1).ToString() + "%";
            }
            else
            {
                this.PercentageString = Utils.RoundFloatToString(percentage) + "%";
            }
            // The set is stored as passed in, not copied, and Count always reflects its current
            // size.
            this.IDs = ids;
        }
    }
}
