/*
 * View model for the "Table" tab, which shows a TC table and a PJ table side by side or stacked.
 * It keeps the split orientation and the star sizes of two rows and two columns, loads them from
 * settings in the constructor and writes them back in OnSave. The code-behind writes the row and
 * column sizes here when a splitter drag ends, and IsHorizontalSplit is a two-way view of
 * SplitMode.
 */
using System;
using System.Windows;
using TACLibrary.Config;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.AltSplice
{
    public class AltSpliceTableTabVM : ResultTabVM
    {
        #region Public Property

        // field
        private readonly ViewerSetting _settings;
        /// <summary>
        /// The row and column defaults differ slightly (99 and 100), and the constructor also keeps
        /// each stored pair from being equal.
        /// </summary>
        private SplitOption _splitMode = SplitOption.Horizontal;
        private GridLength _row1Height = new GridLength(99, GridUnitType.Star);
        private GridLength _row2Height = new GridLength(100, GridUnitType.Star);
        private GridLength _col1Width = new GridLength(99, GridUnitType.Star);
        private GridLength _col2Width = new GridLength(100, GridUnitType.Star);

        public TableVM TCTable { get; private set; }
        public TableVM PJTable { get; private set; }
        public ContrastSelectionVM ContrastSelection { get; private set; }

        // binding
        public bool IsHorizontalSplit
        {
            get { return _splitMode == SplitOption.Horizontal; }
            set
            {
                SplitMode = value ? SplitOption.Horizontal : SplitOption.Vertical;
            }
        }
        public SplitOption SplitMode
        {
            get { return _splitMode; }
            set
            {
                if (_splitMode == value) return;
                _splitMode = value;
                // Raises both names because IsHorizontalSplit is derived from _splitMode; setting
                // the same mode again raises nothing.
                OnPropertyChanged("SplitMode", "IsHorizontalSplit");
            }

        }
        public GridLength Row1Height
        {
            get { return _row1Height; }
            // These setters raise PropertyChanged on every assignment, even when the value is
            // unchanged.
            set { _row1Height = value; OnPropertyChanged("Row1Height"); }
        }
        public GridLength Row2Height
        {
            get { return _row2Height; }
            set { _row2Height = value; OnPropertyChanged("Row2Height"); }
        }
        public GridLength Col1Width
        {
            get { return _col1Width; }
            set { _col1Width = value; OnPropertyChanged("Col1Width"); }
        }
        public GridLength Col2Width
        {
            get { return _col2Width; }
            set { _col2Width = value; OnPropertyChanged("Col2Width"); }
        }
        #endregion

        public AltSpliceTableTabVM(ContrastSelectionVM contrastSelection, ViewerSetting settings, TableVM tcTable, TableVM pjTable) : base("Table")
        {
            _settings = settings;
            TCTable = tcTable;
            PJTable = pjTable;
            ContrastSelection = contrastSelection;

            double lenVal;
            // A stored size is used only if the key exists and the value is positive; a missing
            // key, zero or a negative value keeps the default.
            if (_settings.Get("SplitView_Row1Height", out lenVal) && lenVal > 0)
            { _row1Height = new GridLength(lenVal, GridUnitType.Star); }
            if (_settings.Get("SplitView_Row2Height", out lenVal) && lenVal > 0)
            { _row2Height = new GridLength(lenVal, GridUnitType.Star); }
            if (_settings.Get("SplitView_Col1Width", out lenVal) && lenVal > 0)
            { _col1Width = new GridLength(lenVal, GridUnitType.Star); }
            if (_settings.Get("SplitView_Col2Width", out lenVal) && lenVal > 0)
            { _col2Width = new GridLength(lenVal, GridUnitType.Star); }

            // Equal pairs are split apart by scaling the second value: if both rows were stored as
            // 150, Row2Height becomes 148.5. The check compares the values exactly.
            if (_row1Height.Value == _row2Height.Value) _row2Height = new GridLength(_row2Height.Value * 0.99, GridUnitType.Star);
            if (_col1Width.Value == _col2Width.Value) _col2Width = new GridLength(_col2Width.Value * 0.99, GridUnitType.Star);

            string splitModeName;
            SplitOption splitModeVal;
            // Restores the mode only when the stored string parses as a SplitOption; otherwise it
            // stays Horizontal.
            if (_settings.Get("SplitView_SplitMode", out splitModeName) && Enum.TryParse(splitModeName, out splitModeVal)) _splitMode = splitModeVal;
        }

        /// <summary>
        /// Writes the mode as its enum name, which the constructor's Enum.TryParse reads back.
        /// Sizes are saved as raw numbers, and the constructor turns them back into star lengths.
        /// </summary>
        protected override void OnSave()
        {
            _settings.Set("SplitView_SplitMode", SplitMode.ToString());
            _settings.Set("SplitView_Row1Height", Row1Height.Value);
            _settings.Set("SplitView_Row2Height", Row2Height.Value);
            _settings.Set("SplitView_Col1Width", Col1Width.Value);
            _settings.Set("SplitView_Col2Width", Col2Width.Value);
            base.OnSave();
        }

        protected override System.Windows.FrameworkElement CreateNewView()
        {
            return new AltSpliceTableTabView();
        }
    }
}
