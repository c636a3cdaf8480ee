/*
 * Base for summary tabs that build a WPF FlowDocument on demand and signal when it must be
 * rebuilt. LoadDocument builds the document through the subclass's OnCreateDocument only while the
 * tab is active, and caches it in _doc until MarkAsDirty clears it. Both MarkAsDirty and
 * activation increase RefreshFlag. Its change notification is the cue for a view to call
 * LoadDocument again; SummaryRichTextBox does this when its own RefreshFlag property changes. The
 * other helpers append indented paragraphs, styled runs, blank spacer lines and bordered tables to
 * a document.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TACViewerLibrary.Summary
{
    public abstract class BaseSummaryTabVM : ResultTabVM
    {
        /// <summary>
        /// The counter's value means nothing by itself; only its changes matter, because each
        /// increment raises a property change.
        /// </summary>
        private int _refreshFlag;
        protected FlowDocument _doc;

        /// <summary>
        /// Device-independent units of first-line indent per indent level, so level 2 indents by
        /// 30.
        /// </summary>
        protected const double INDENT_WIDTH = 15;
        protected const string DOT = "• ";

        public BaseSummaryTabVM(string title) : base(title) { }

        // We can't bind to IntPointer so increase the refresh flag to indicate a refresh is needed
        public int RefreshFlag
        {
            get { return _refreshFlag; }
            private set
            {
                _refreshFlag = value;
                OnPropertyChanged("RefreshFlag");
            }
        }

        /// <summary>
        /// Formats count/total as a percentage with up to two decimals: 3 of 8 is 0.375, shown as
        /// 37.5%, and 1 of 3 shows as 33.33%. A zero total yields 0% instead of dividing by zero.
        /// </summary>
        public string GetPercentageString(int count, int total)
        {
            if (total == 0)
                return "0%";
            return ((double)count / total).ToString("0.##%");
        }

        /// <summary>
        /// Returns the cached document, building it only when none is cached and the tab is active.
        /// An inactive tab with no cache gets null, and the build waits until activation increases
        /// RefreshFlag.
        /// </summary>
        public FlowDocument LoadDocument()
        {
            if (_doc == null && IsActive)
                _doc = OnCreateDocument();

            return _doc;
        }

        protected abstract FlowDocument OnCreateDocument();

        protected override void OnIsActiveChanged()
        {
            // If this becomes active and there's nothing saved, then trigger display refresh
            if (IsActive)
                RefreshFlag++;

            base.OnIsActiveChanged();
        }

        /// <summary>
        /// Drops the cached document and increases RefreshFlag so a listening view asks for a fresh
        /// build; call this whenever the data behind the document changes.
        /// </summary>
        public void MarkAsDirty()
        {
            _doc = null;
            RefreshFlag++;
        }

        /// <summary>
        /// Zero margin keeps consecutive paragraphs flush; TextIndent shifts only the first line,
        /// by indentLevel * INDENT_WIDTH.
        /// </summary>
        protected Paragraph CreateParagraph(int indentLevel) =>
            new Paragraph()
            {
                Margin = new Thickness(),
                TextIndent = indentLevel * INDENT_WIDTH,
            };

        protected Paragraph CreateParagraph(int indentLevel, string text, bool bold = false, bool underline = false, double fontSize = 13)
        {
            Paragraph par = CreateParagraph(indentLevel);

            par.Inlines.Add(CreateRun(text, bold, underline, fontSize));
            return par;
        }
        
        protected void AddParagraph(FlowDocument doc, int indentLevel, string text, bool bold = false, bool underline = false, double fontSize = 13)
        {
            doc.Blocks.Add(CreateParagraph(indentLevel, text, bold, underline, fontSize));
        }

        protected void AddLineBreak(FlowDocument doc)
        {
            doc.Blocks.Add(CreateParagraph(0));
        }

        protected Run CreateRun(string text, bool bold = false, bool underline = false, double fontSize = 13)
        {
            Run run = new Run(text)
            {
                FontSize = fontSize,
            };

            if (bold)
                run.FontWeight = FontWeights.Bold;

            if (underline)
                run.TextDecorations = TextDecorations.Underline;

            return run;
        }

        /// <summary>
        /// Builds a bordered table from string rows, or returns null for null or empty input so
        /// AddTable can skip it. The first row sets the column count. Each column's width comes
        /// from its longest non-empty text across all rows, compared by character count rather than
        /// rendered width. With firstRowIsHeader set, row 0 is bold on a grey background and
        /// ignores rightAligned. In the other rows a cell is right-aligned where rightAligned[j] is
        /// true, and rightAligned may be null.
        /// </summary>
        protected Table CreateTable(List<string[]> rows, bool firstRowIsHeader, bool[] rightAligned)
        {
            if (rows == null || rows.Count == 0)
                return null;

            Brush border = Brushes.DimGray;
            Table table = new Table()
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                BorderBrush = border,
                CellSpacing = 0,
                TextAlignment = TextAlignment.Justify,
            };

            // measure column widths
            string[] columnText = new string[rows[0].Length];
            for (int i = 0; i < rows.Count; i++)
            {
                string[] row = rows[i];
                for (int j = 0; j < columnText.Length; j++)
                {
                    string cell = row[j];
                    if (string.IsNullOrEmpty(cell))
                        continue;

                    string column = columnText[j];
                    // Empty cells never replace the stored text, so a column with only empty cells
                    // measures as empty and gets the minimum width.
                    if (string.IsNullOrEmpty(column) || column.Length < cell.Length)
                        columnText[j] = cell;
                }
            }

            // create the rows & columns
            TableRowGroup table_group = new TableRowGroup();
            for (int i = 0; i < rows.Count; i++)
            {
                string[] row_text = rows[i];

                // create columns upon loading the header
                if (i == 0)
                {
                    for (int j = 0; j < row_text.Length; j++)
                    {
                        table.Columns.Add(new TableColumn()
                        {
                            Width = new GridLength(MeasureColumnWidth(columnText[j], table)),
                        });
                    }
                }

                TableRow row = new TableRow();

                for (int j = 0; j < row_text.Length; j++)
                {
                    TableCell cell = new TableCell(new Paragraph(new Run(row_text[j])));

                    // bolden header
                    if (firstRowIsHeader && i == 0)
                    {
                        cell.Background = Brushes.Gainsboro;
                        cell.FontWeight = FontWeights.Bold;
                    }
                    cell.BorderThickness = new Thickness(1, 1, 1, 1);
                    cell.BorderBrush = border;
                    cell.TextAlignment = TextAlignment.Justify;

                    // align numbers to the right
                    if (!firstRowIsHeader || i != 0)
                    {
                        if (rightAligned != null && rightAligned[j])
                            cell.TextAlignment = TextAlignment.Right;
                    }

                    cell.Padding = new Thickness(4, 2, 4, 2);

                    row.Cells.Add(cell);
                }

                table_group.Rows.Add(row);
            }

            table.RowGroups.Add(table_group);
            return table;
        }

        protected void AddTable(FlowDocument doc, List<string[]> rows, bool firstRowIsHeader, bool[] rightAligned)
        {
            AddTable(doc, CreateTable(rows, firstRowIsHeader, rightAligned));
        }

        /// <summary>
        /// Null tables, which CreateTable returns for no rows, are skipped without adding anything.
        /// </summary>
        protected void AddTable(FlowDocument doc, Table table)
        {
            if (table == null)
                return;

            doc.Blocks.Add(table);
        }
        
        /// <summary>
        /// Measures the text on one line in the table's font, adds 20 for padding and clamps the
        /// result to 70..550. A string 30 wide gives 50, raised to 70; one 200 wide gives 220. Null
        /// or empty text gets the minimum of 70.
        /// </summary>
        private double MeasureColumnWidth(string text, Table table)
        {
            if (string.IsNullOrEmpty(text))
                return 70;

            FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, 
                FlowDirection.LeftToRight, new Typeface(table.FontFamily, table.FontStyle, table.FontWeight, table.FontStretch), table.FontSize, table.Foreground, null, TextFormattingMode.Display)
            {
                MaxLineCount = 1,
            };

            return System.Math.Min(550, System.Math.Max(70, ft.Width + 20));
        }
    }
}
