/*
 * Holds the export dialog's choices as change-notifying properties for binding. The pathway,
 * histogram and both flags recompute ShowPathwayParams. GetExportParameters turns the flags into
 * an ExportParameters, expanding "both" into both parts and mapping the quality flags to a DPI.
 * Pathway export, ExportAll and medium quality start out true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    public sealed class ExportParametersEditorViewModel : INotifyPropertyChanged
    {
        private bool _exportPathway = true;

        private bool _exportHistogram;
        private bool _exportBoth;
        private bool _isExportingImage;

        private bool _mediumImageQuality = true;
        private bool _lowImageQuality;
        private bool _highImageQuality;
        private bool _ultraHighImageQuality;

        private bool _exportAll = true;
        private bool _exportZoomed;

        /// <summary>
        /// Starts true to match the initial ExportPathway value, since UpdateShowPathwayParams runs
        /// only when a flag changes.
        /// </summary>
        private bool _showPathwayParams = true;

        public bool ShowPathwayParams
        {
            get { return _showPathwayParams; }
            set
            {
                // The equality guard in each setter skips the field write and notification when
                // the value is unchanged, so bindings that write back the same value raise no
                // event.
                if (value == _showPathwayParams) return;
                _showPathwayParams = value;
                OnPropertyChanged(nameof(ShowPathwayParams));
            }
        }

        public bool ExportPathway
        {
            get { return _exportPathway; }
            set
            {
                if (value.Equals(_exportPathway)) return;
                _exportPathway = value;
                // ShowPathwayParams is recomputed before this property's own notification, so
                // listeners see the dependent change first.
                UpdateShowPathwayParams();
                OnPropertyChanged(nameof(ExportPathway));
            }
        }

        public bool ExportHistogram
        {
            get { return _exportHistogram; }
            set
            {
                if (value.Equals(_exportHistogram)) return;
                _exportHistogram = value;
                // Histogram alone never shows the pathway options: with histogram true and pathway
                // and both false, ShowPathwayParams becomes false.
                UpdateShowPathwayParams();
                OnPropertyChanged(nameof(ExportHistogram));
            }
        }

        public bool ExportBoth
        {
            get { return _exportBoth; }
            set
            {
                if (value.Equals(_exportBoth)) return;
                _exportBoth = value;
                UpdateShowPathwayParams();
                OnPropertyChanged(nameof(ExportBoth));
            }
        }

        private void UpdateShowPathwayParams()
        {
            // The pathway options are shown when the pathway is exported, alone or as part of
            // both.
            ShowPathwayParams = ExportPathway || ExportBoth;
        }

        public bool ExportZoomed
        {
            get { return _exportZoomed; }
            set
            {
                if (value == _exportZoomed) return;
                _exportZoomed = value;
                OnPropertyChanged(nameof(ExportZoomed));
            }
        }
        public bool ExportAll
        {
            get { return _exportAll; }
            set
            {
                if (value == _exportAll) return;
                _exportAll = value;
                OnPropertyChanged(nameof(ExportAll));
            }
        }

        public bool IsExportingImage
        {
            get { return _isExportingImage; }
            set
            {
                if (value.Equals(_isExportingImage)) return;
                _isExportingImage = value;
                OnPropertyChanged(nameof(IsExportingImage));
            }
        }

        public bool LowImageQuality
        {
            get { return _lowImageQuality; }
            set
            {
                if (value.Equals(_lowImageQuality)) return;
                _lowImageQuality = value;
                OnPropertyChanged(nameof(LowImageQuality));
            }
        }
        public bool MediumImageQuality
        {
            get { return _mediumImageQuality; }
            set
            {
                if (value.Equals(_mediumImageQuality)) return;
                _mediumImageQuality = value;
                OnPropertyChanged(nameof(MediumImageQuality));
            }
        }
        public bool HighImageQuality
        {
            get { return _highImageQuality; }
            set
            {
                if (value.Equals(_highImageQuality)) return;
                _highImageQuality = value;
                OnPropertyChanged(nameof(HighImageQuality));
            }
        }
        public bool UltraHighImageQuality
        {
            get { return _ultraHighImageQuality; }
            set
            {
                if (value.Equals(_ultraHighImageQuality)) return;
                _ultraHighImageQuality = value;
                OnPropertyChanged(nameof(UltraHighImageQuality));
            }
        }

        /// <summary>
        /// "Both" sets both flags. For example, ExportBoth true with the other two false yields
        /// ExportHistogram and ExportPathway both true. ExportPathwayZoomed copies ExportZoomed
        /// directly.
        /// </summary>
        public ExportParameters GetExportParameters()
        {
            ExportParameters parameters = new ExportParameters()
            {
                ExportHistogram = (ExportHistogram || ExportBoth),
                ExportPathway = (ExportPathway || ExportBoth),
                ExportPathwayZoomed = ExportZoomed
            };

            SetImageQuality(parameters);

            return parameters;
        }

        /// <summary>
        /// The flags are checked from lowest to highest, so if several are true the last wins:
        /// medium and high together give 300. If none is true, Dpi keeps its int default of 0.
        /// </summary>
        private void SetImageQuality(ExportParameters expParams)
        {
            if (LowImageQuality)
            {
                expParams.ImageParameters.Dpi = 96;
            }

            if(MediumImageQuality)
            {
                expParams.ImageParameters.Dpi = 150;
            }

            if (HighImageQuality)
            {
                expParams.ImageParameters.Dpi = 300;
            }
            if (UltraHighImageQuality)
            {
                expParams.ImageParameters.Dpi = 600;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
