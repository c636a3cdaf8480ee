using System.Windows;
using System.Windows.Controls;


namespace TACViewerLibrary.Annotations
{
    public partial class CustomAnnotationsView: UserControl
    {
        /// <summary>
        /// This view holds only an empty grid.
        /// </summary>
        public CustomAnnotationsView()
        {
            InitializeComponent();
        }
    }
}
