/*
 * Holds the export dialog's choices: which rows to export, which column set to export, and several
 * include flags. It also builds the dialog's view. The row choice and the column choice are each
 * kept in a single enum field. Each is exposed both as the enum and as one bool property per
 * value, so radio-button style bindings can set it. Setting the enum raises change notifications
 * for all of its bool views at once. The three Has flags are set only in the constructor and are
 * read-only afterwards.
 */
using System.Windows;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.Export
{
    public class ExportDialogVM : DialogVM
    {
        private ExportRowOption _rowOption;
        private bool _allCols;
        /// <summary>
        /// Lists the three column choices in the order they are offered, and Options returns this
        /// same array.
        /// </summary>
        public readonly ExportColumnOption[] _options = { ExportColumnOption.ColumnsOnly, ExportColumnOption.SampleSignalsOnly, ExportColumnOption.BothColumnsAndSignals };
        private ExportColumnOption _columnOption;
        private bool _includeAllSamples;
        private bool _includeDabg;
        private bool _includeExonLevel;
        public bool _includeAllPrecision;

        /// <summary>
        /// The base receives the dialog title, a 350 by 370 size and window options with an
        /// OK/Cancel button set.
        /// </summary>
        public ExportDialogVM(bool hasSamples, bool hasDabg, bool hasExonLevel) : base("Export", new Size(350, 370), new DialogWindowOptions(DialogButton.OKCancel, null, false, true, false, true, true, true))
        {
            HasSamples = hasSamples;
            HasDabg = hasDabg;
            HasExonLevel = hasExonLevel;
        }

        public ExportRowOption RowOption
        {
            get { return _rowOption; }
            set
            {
                // Returning early on an unchanged value avoids raising notifications for all four
                // properties.
                if (_rowOption == value) return;
                _rowOption = value;
                // AllRows, CurrentRows and SelectionOnly are computed from _rowOption, so they are
                // notified together with RowOption. Otherwise a binding to one of them would keep
                // showing its old value.
                OnPropertyChanged(new[] {"RowOption", "AllRows", "CurrentRows", "SelectionOnly"});
            }
        }

        public bool AllRows
        {
            get { return _rowOption == ExportRowOption.AllRows; }
            set
            {
                // A false value is ignored. The row option changes only when another choice is set
                // to true, so clearing one radio button never leaves the dialog without a row
                // choice.
                if (value) RowOption = ExportRowOption.AllRows;
            }
        }

        public bool CurrentRows
        {
            get { return _rowOption == ExportRowOption.CurrentRows; }
            set
            {
                if (value) RowOption = ExportRowOption.CurrentRows;
            }
        }

        public bool SelectionOnly
        {
            get { return _rowOption == ExportRowOption.SelectionOnly; }
            set
            {
                if (value) RowOption = ExportRowOption.SelectionOnly;
            }
        }

        public bool AllColumns
        {
            get { return _allCols; }
            set { SetField(ref _allCols, value, "AllColumns"); }
        }

        public ExportColumnOption[] Options
        {
            get { return _options; }
        }

        public ExportColumnOption ColumnOption
        {
            get { return _columnOption; }
            set
            {
                if (_columnOption == value) return;
                _columnOption = value;
                // The three bool views are computed from _columnOption, so each change notifies
                // all of them with ColumnOption.
                OnPropertyChanged(new[] {"ColumnOption", "ColumnsOnly", "SampleSignalsOnly", "BothColumnsAndSignals"});
            }
        }

        public bool ColumnsOnly
        {
            get { return _columnOption == ExportColumnOption.ColumnsOnly; }
            // Like the row setters, only a true value selects this option.
            set { if (value) ColumnOption = ExportColumnOption.ColumnsOnly; }
        }

        public bool SampleSignalsOnly
        {
            get { return _columnOption == ExportColumnOption.SampleSignalsOnly; }
            set { if (value) ColumnOption = ExportColumnOption.SampleSignalsOnly; }
        }

        public bool BothColumnsAndSignals
        {
            get { return _columnOption == ExportColumnOption.BothColumnsAndSignals; }
            set { if (value) ColumnOption = ExportColumnOption.BothColumnsAndSignals; }
        }

        /// <summary>
        /// These three flags come only from the constructor arguments.
        /// </summary>
        public bool HasSamples { get; private set; }

        public bool HasDabg { get; private set; }

        public bool HasExonLevel { get; private set; }

        public bool IncludeAllSamples
        {
            get { return _includeAllSamples; }
            set { SetField(ref _includeAllSamples, value, "IncludeAllSamples"); }
        }

        public bool IncludeDabg
        {
            get { return _includeDabg; }
            set { SetField(ref _includeDabg, value, "IncludeDabg"); }
        }

        public bool IncludeExonLevel
        {
            get { return _includeExonLevel; }
            set { SetField(ref _includeExonLevel, value, "IncludeExonLevel"); }
        }

        public bool IncludeAllPrecision
        {
            get { return _includeAllPrecision; }
            set { SetField(ref _includeAllPrecision, value, "IncludeAllPrecision"); }
        }

        /// <summary>
        /// Returns a new ExportDialogView on each call; the view is not cached here.
        /// </summary>
        protected override FrameworkElement CreateNewView()
        {
            return new ExportDialogView();
        }
    }
}
