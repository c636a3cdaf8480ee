/*
 * Tooltip content that shows one bucket's range text. SetRange writes the text only when the text
 * block exists and the new text differs.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.TargetMapping
{
    /// <summary>
    /// Interaction logic for TargetBucketTooltip.xaml
    /// </summary>
    public partial class TargetBucketTooltip : UserControl
    {
        public TargetBucketTooltip()
        {
            InitializeComponent();
        }

        public void SetRange(string range)
        {
            if (this.rangeTextBlock != null && this.rangeTextBlock.Text != range)
            {
                this.rangeTextBlock.Text = range;
            }
        }
    }
}
