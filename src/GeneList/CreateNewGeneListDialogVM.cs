/*
 * Dialog view model that holds the free text the user types and turns it into a set of distinct,
 * trimmed entries. GetList splits the text on semicolons, commas and line breaks. The dialog
 * builds its view through CreateNewView and shows an OK button. IsGeneSymbols is a
 * change-notifying flag that starts as true.
 */
using System.Collections.Generic;
using System.Windows;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.GeneList
{
    public class CreateNewGeneListDialogVM : DialogVM
    {
        private string _text;

        public bool IsGeneSymbols
        {
            get { return _isGeneSymbols; }
            set
            {
                if (_isGeneSymbols == value)
                    return;
                _isGeneSymbols = value;
                OnPropertyChanged("IsGeneSymbols");
            }
        }
        private bool _isGeneSymbols = true;


        public CreateNewGeneListDialogVM()
            : base("Create New Gene List", new Size(350, 450), new DialogWindowOptions(
                DialogButton.OK, null, false, true, false, false, true, true))
        {
        }

        public string Text
        {
        	get { return _text; }
        	set { SetField(ref _text, value, "Text"); }
        }

        /// <summary>
        /// For example, "A, B;\r\nA\n  " has its carriage returns removed and splits into "A", "
        /// B", "", "A" and "  ". The blank pieces are skipped and the rest are trimmed, so the
        /// result is {A, B}. Null or empty text gives an empty set, never null.
        /// </summary>
        public HashSet<string> GetList()
        {
            var hashSet = new HashSet<string>();
            if (!string.IsNullOrEmpty(Text))
            {
                // Removing \r first lets Windows-style line endings split on \n alone, so no stray
                // carriage return is left on an entry.
                var split = Text.Replace("\r", string.Empty).Split(new char[] { ';', ',', '\n' });
                foreach (var item in split)
                {
                    if (string.IsNullOrWhiteSpace(item))
                        continue;
                    var s = item.Trim();
                    if (s == string.Empty)
                        continue;
                    hashSet.Add(s);
                }
            }

            return hashSet;
        }

        protected override FrameworkElement CreateNewView()
        {
            return new CreateNewGeneListDialog();
        }
    }
}
