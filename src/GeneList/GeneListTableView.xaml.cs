/*
 * Code-behind for the gene list table view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.GeneList
{
	public partial class GeneListTableView : UserControl
	{
		public GeneListTableView()
		{
			InitializeComponent();
		}
	}
}
