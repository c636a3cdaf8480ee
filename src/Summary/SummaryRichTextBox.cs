using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TACViewerLibrary.Summary
{
    public class SummaryRichTextBox : RichTextBox
    {
        /// <summary>
        /// The initial value is -1, so the first flag value set differs and fires the callback. The
        /// owner type is registered as RichTextBox.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(RichTextBox),
            new FrameworkPropertyMetadata(-1, OnRefreshFlagChanged));

        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        public static void OnRefreshFlagChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is RichTextBox rich_text_box)
            {
                if (rich_text_box.DataContext is BaseSummaryTabVM summaryVM)
                {
                    FlowDocument doc = summaryVM.LoadDocument();
                    // We still need to update the document property if it is null,otherwise it will retain the last state after summaryVM gets disposed
                    // which will look odd
                    doc = doc ?? new FlowDocument();
                    rich_text_box.Document = doc;
                }
            }
        }
    }
}
