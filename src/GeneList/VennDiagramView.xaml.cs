/*
 * Code-behind for the Venn diagram view: two menu handlers either print the VisualControl element
 * or save it as an image in the format named by the clicked menu item.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources.Print;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// Interaction logic for VennDiagramView.xaml
    /// </summary>
    public partial class VennDiagramView : UserControl
    {
        public VennDiagramView()
        {
            InitializeComponent();
        }

        void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintHelper.Print(this.VisualControl, "TAC");
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            // Only a MenuItem sender is handled; its Tag supplies the image format, and a Tag that
            // is not a string gives a null format.
            var item = sender as MenuItem;
            if (item == null)
            {
                return;
            }
            var format = item.Tag as string;
            SaveImageHelper.SaveImage(this.VisualControl, format);
        }
    }
}
