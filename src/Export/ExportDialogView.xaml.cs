/*
 * Code-behind for the export dialog view; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace TACViewerLibrary.Export
{
    public partial class ExportDialogView : UserControl
    {
        public ExportDialogView()
        {
            InitializeComponent();
        }
    }
}
