/*
 * Code-behind for the gene-list dialog view. When its text box finishes loading, keyboard focus
 * moves into it so the user can start typing at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// Interaction logic for CreateNewGeneListDialog.xaml
    /// </summary>
    public partial class CreateNewGeneListDialog : UserControl
    {
        public CreateNewGeneListDialog()
        {
            InitializeComponent();
        }

        private void _textBox_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
                tb.Focus();
        }
    }
}
