/*
 * Tooltip content for an exon. SetContent shows the ID and a chromosome/position/strand string
 * formatted by GenomicPosition, so both text blocks change together.
 */
using TACLibrary;
using System.Windows.Controls;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public partial class ExonToolTip : UserControl
    {
        public ExonToolTip()
        {
            InitializeComponent();
        }

        private string _id;
        public string ID
        {
            get { return _id; }
            // The setter is private so the ID can only change through SetContent, which keeps the
            // stored ID and the text block in step.
            private set
            {
                _id = value;
                _idTextBlock.Text = _id;
            }
        }

        public void SetContent(string id, string chromosome, GenomicPosition position, Strand s)
        {
            ID = id;
            _positionTextBlock.Text = GenomicPosition.ToFormattedString(chromosome, position, s);
        }
    }
}
