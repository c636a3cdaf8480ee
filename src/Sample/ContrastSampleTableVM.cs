/*
 * Filters the sample table down to the samples that belong to the current contrast's subgroups,
 * with a toggle that shows every sample again. Flipping the toggle saves the settings and reloads
 * the rows. Changing the contrast reloads the rows, raises change notifications for the contrast
 * and its comparison flag, and then fires the contrast-changed event. Row loading uses the base
 * class and then filters its result by row index.
 */
using System.Collections.Generic;

using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACLibrary.Threshold;
using TACResources.Table;

namespace TACViewerLibrary.Sample
{
    public class ContrastSampleTableVM : SampleTableVM
    {
        public bool ShowContrastSamplesOnly
        {
            get => _showContrastSamplesOnly;
            // Returns early when the value is unchanged, so Save and Reload are not rerun;
            // otherwise it notifies, persists, then reloads with the new filter state.
            set
            {
                if (_showContrastSamplesOnly == value) return;
                _showContrastSamplesOnly = value;
                OnPropertyChanged(nameof(ShowContrastSamplesOnly));
                
                Save();
                Reload(true);
            }
        }
        /// <summary>
        /// Starts as true, so contrast filtering is on until the user turns it off.
        /// </summary>
        private bool _showContrastSamplesOnly = true;

        public ContrastSampleTableVM(
            TACResult tacResult, SampleThresholdTable thresholdTable, ITableAccessor tableAccessor,
            string arrayType, ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts
        ) : base(
            tacResult, thresholdTable, tableAccessor, arrayType, settings, currentContrast, allContrasts
        )
        { } // End of constructor
        
        protected override void OnCurrentContrastChanged()
        {
            // The rows are reloaded before the notifications and the event, so anything reacting
            // to them already sees rows that match the new contrast.
            Reload(true);
            OnPropertyChanged(nameof(CurrentContrast), nameof(IsComparisonContrast));
            RaiseContrastChangedEvent();
        }
        
        /// <summary>
        /// False both when no contrast is selected and when the contrast is of QC type.
        /// </summary>
        public bool IsComparisonContrast => CurrentContrast != null && CurrentContrast.ContrastType != ContrastType.QC;
        
        protected override RowVM[] LoadRows()
        {
            RowVM[] rows = base.LoadRows();
            ContrastVM contrast = CurrentContrast;
            // With no contrast, or with the toggle off, the base rows are returned untouched.
            if (contrast == null || ShowContrastSamplesOnly == false) return rows;

            // Collect all subgroup indices
            HashSet<int> indices = new HashSet<int>();
            // The set merges indices that several subgroups share; for example, subgroups {0,2}
            // and {2,5} give {0,2,5}.
            for (int i = 0; i < contrast.SubGroupCount; ++i)
            {
                foreach (int index in contrast.GetSubGroupIndices(i))
                {
                    indices.Add(index);
                }
            }

            List<RowVM> newRows = new List<RowVM>();
            foreach (RowVM row in rows)
            {
                // Keeps the base row order and drops every row whose RowIndex is in no subgroup; a
                // contrast with empty subgroups yields an empty array.
                if (indices.Contains(row.RowIndex))
                {
                    newRows.Add(row);
                }
            }

            return newRows.ToArray();
        }
    }
}
