/*
 * Hosts a ScaleSettingVM as the data context of the scale settings view. The GraphTabVM
 * constructor builds a fresh view model, and Validate hands back that view model's first range
 * error, or null.
 */
using System.Windows;
using System.Windows.Controls;
using TACLibrary;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph
{
    /// <summary>
    /// Interaction logic for ScaleSettingDialog.xaml
    /// </summary>
    public partial class ScaleSettingDialog : UserControl, IValidateDialog
    {
        public readonly ScaleSettingVM ScaleSettings;

        public ScaleSettingDialog(GraphTabVM graph)
            : this(new ScaleSettingVM(graph))
        {
        }

        public ScaleSettingDialog(ScaleSettingVM setting)
        {
            InitializeComponent();
            ScaleSettings = setting;

            DataContext = ScaleSettings;
        }

        public string Validate()
        {
            return ScaleSettings.Validate();
        }
    }
}
