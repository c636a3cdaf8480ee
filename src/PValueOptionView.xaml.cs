/*
 * Code-behind for a p-value option control that pushes a text box's typed value to its bound
 * source on every key release. Without this, the binding would wait for its usual update trigger,
 * for example losing focus.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TACViewerLibrary
{
    /// <summary>
    /// Interaction logic for PValueOptionView.xaml
    /// </summary>
    public partial class PValueOptionView : UserControl
    {
        public PValueOptionView()
        {
            InitializeComponent();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender != null && sender is TextBox)
            {
                TextBox txt = sender as TextBox;
                // A text box without a binding on Text returns null here and is left alone.
                System.Windows.Data.BindingExpression binding = txt.GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }
    }
}
