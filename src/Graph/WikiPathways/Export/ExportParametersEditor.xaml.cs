/*
 * Hosts the export options UI. Its view model comes from the control's resources under the key
 * "ViewModel", so it exists only after InitializeComponent, and the constructor then flags image
 * export when the type is Image.
 */
using System.Windows.Controls;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    /// <summary>
    /// Interaction logic for ExportParametersEditor.xaml
    /// </summary>
    public partial class ExportParametersEditor : UserControl
    {
        private ExportParametersEditorViewModel ViewModel
        {
            get { return (ExportParametersEditorViewModel)Resources["ViewModel"]; }
        }

        public ExportParametersEditor(ExportType type)
        {
            InitializeComponent();
            ViewModel.IsExportingImage = type == ExportType.Image;
        }

        public ExportParameters GetExportParameters()
        {
            return ViewModel.GetExportParameters();
        }


    }
}
