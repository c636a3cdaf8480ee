using System.Windows;
using System.Windows.Controls;


namespace TACViewerLibrary.Annotations
{
    public partial class CustomAnnotationsView: UserControl
    {
        /// <summary>
        /// The annotation file, the columns to add and how assignments are added.
        /// </summary>
        public CustomAnnotationsView()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // The dialog itself offers only Cancel; this button is its OK, so the caller creates the columns.
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
