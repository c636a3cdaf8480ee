/*
 * Code-behind for the scatter plot view: its Print and Save menu handlers hand VisualControl to
 * the shared print and image-save helpers.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources.Print;

namespace TACViewerLibrary.Graph.ScatterPlot
{
  /// <summary>
  /// Interaction logic for ScatterPlotView.xaml
  /// </summary>
  public partial class ScatterPlotView : UserControl
  {
    public ScatterPlotView()
    {
      InitializeComponent();
    }

    private void Print_Click(object sender, RoutedEventArgs e)
    {
      PrintHelper.Print(VisualControl, "TAC");
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
      MenuItem m = sender as MenuItem;
      // Only menu items are handled; their Tag string is passed to the save helper.
      if (m == null)
        return;

      SaveImageHelper.SaveImage(VisualControl, m.Tag as string);
    }
  }
}
