/*
 * Draws the group names under the probeset bar graph. For n groups, the width is split into 2n + 1
 * equal columns, and each name is centered on an odd column. Names are drawn flat when the longest
 * one fits in two columns and turned 90 degrees otherwise. MeasureOverride and OnRender both make
 * that choice from the longest name, so the requested height matches the drawn text.
 * ProbesetDetailTabView hosts the graph and hands its VisualControl to the print and save-image
 * helpers.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace TACViewerLibrary.Graph.ProbesetDetail
{
    public class ProbesetDetailsLabelControl : Control
    {
        /// <summary>
        /// Replacing the list re-measures and redraws, but changes made inside the same list
        /// instance trigger neither.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(List<ProbesetDetailGroup>), typeof(ProbesetDetailsLabelControl), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public List<ProbesetDetailGroup> Groups
        {
            get { return (List<ProbesetDetailGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        private readonly Typeface _typeface;

        public ProbesetDetailsLabelControl()
        {
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        }

        public const double LabelAngle = 90;
        private const double _fontSize = 11.0;
        protected const double MIN_TEXT_WIDTH = 10; // if the width of the control is less than this many px for each group, just don't render the text
        /// <summary>
        /// A finite width is needed to divide into columns; an unbounded width, no groups, or
        /// columns under MIN_TEXT_WIDTH return an empty size. Example: 500 px and 4 groups give 9
        /// columns of about 55.6 px, so a name up to about 111 px wide stays flat and the height is
        /// its text height plus 10.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double totalWidth = constraint.Width;
            double height = constraint.Height;
            var groups = Groups;
            if (double.IsInfinity(totalWidth) || groups == null || groups.Count == 0)
            {
                return new Size(0, 0);
            }

            double colWidth = totalWidth / (groups.Count * 2 + 1);
            if (colWidth < MIN_TEXT_WIDTH)
            {
                // group bucket width is too less, in this situation we don't render group labels
                return new Size(0, 0);
            }

            // find the max length string
            string maxString = string.Empty;
            foreach (var info in groups)
            {
                if (!string.IsNullOrEmpty(info.Name) && info.Name.Length > maxString.Length)
                {
                    maxString = info.Name;
                }
            }

            if (double.IsInfinity(height))
            {
                height = 0;
            }

            FormattedText formattedText = GetFormattedText(maxString, CultureInfo.CurrentUICulture, _fontSize);
            if (formattedText.Width <= colWidth * 2)
            {
                height = formattedText.Height + MIN_TEXT_WIDTH;
                return new Size(totalWidth, height);
            }

            // have to do rotation
            var rotate = new RotateTransform(LabelAngle);
            // Once rotated, the box's height is the text width, so a 150 px name needs 160 px.
            var newBounds = rotate.TransformBounds(new Rect(new Size(formattedText.Width, formattedText.Height)));
            height = newBounds.Height + MIN_TEXT_WIDTH;
            return new Size(totalWidth, height);
        }

        protected FormattedText GetFormattedText(string text, CultureInfo culture, double size)
        {
            return new FormattedText(text, culture, FlowDirection.LeftToRight, _typeface, size, Brushes.Black, null, TextFormattingMode.Display)
            {
                Trimming = TextTrimming.None,
                MaxLineCount = 1
            };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = RenderSize;
            int renderWidth = (int)size.Width;
            int renderHeight = (int)size.Height;
            if (size.IsEmpty || renderWidth <= 0 || renderHeight <= 0)
            {
                return;
            }

            var groups = Groups;
            if (groups == null || groups.Count == 0)
            {
                return;
            }

            // Uses the rendered width truncated to whole pixels, so colWidth can differ slightly
            // from the value in MeasureOverride.
            double colWidth = renderWidth / (groups.Count * 2.0 + 1);
            if (colWidth < MIN_TEXT_WIDTH)
            {
                // group bucket width is too less, in this situation we don't render group labels
                return;
            }

            // find the max length string
            string maxString = string.Empty;
            foreach (var info in groups)
            {
                if (!string.IsNullOrEmpty(info.Name) && info.Name.Length > maxString.Length)
                {
                    maxString = info.Name;
                }
            }

            CultureInfo culture = CultureInfo.CurrentUICulture;
            // One orientation is chosen for all labels from the longest name, so the labels stay
            // uniform.
            bool isHorizontalText = GetFormattedText(maxString, culture, _fontSize).Width <= colWidth * 2;

            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                // Center of column 2i + 1, that is 1.5, 3.5, 5.5 and so on column widths in; with
                // 55.6 px columns, group 0 lands at x 83 and group 1 at x 194.
                int xSignal = (int)Math.Round(colWidth + colWidth * i * 2 + colWidth / 2);

                string name = group.Name;
                if (string.IsNullOrEmpty(name) || colWidth < MIN_TEXT_WIDTH)
                {
                    continue;
                }

                if (isHorizontalText)
                {
                    var formattedName = GetFormattedText(name, culture, _fontSize);
                    // Flat names are centered on xSignal, 5 px below the top.
                    Point pointName = new Point(xSignal - formattedName.Width / 2, 5);
                    drawingContext.DrawText(formattedName, pointName);
                }
                else
                {
                    DrawRotatedText(name, culture, drawingContext, xSignal);
                }
            }
        }

        /// <summary>
        /// Uses the same transform stack as the box plot labels: center the text on the origin,
        /// turn it 90 degrees clockwise, then move it to the group, here with an extra 4 px drop;
        /// the three Pop calls undo the three pushes.
        /// </summary>
        protected void DrawRotatedText(string text, CultureInfo culture, DrawingContext drawingContext, int x)
        {
            FormattedText formattedText = GetFormattedText(text, culture, _fontSize);
            double width = formattedText.Width - formattedText.OverhangLeading;
            double height = formattedText.Height;

            var translateCenterText = new TranslateTransform();
            translateCenterText.Y = -height / 2;
            translateCenterText.X = -width / 2;

            var rotate = new RotateTransform(LabelAngle);

            Rect bounds = new Rect(0, 0, width, height);
            Rect newBounds = rotate.TransformBounds(bounds);

            // we should let the text be slightly above x position so we ocrrect it to be more over it (rather than on next group)
            Point point = new Point(x - 5, newBounds.Height / 2 + 5);
            var translateToGroup = new TranslateTransform(point.X, point.Y);
            translateToGroup.X += newBounds.Width / 2;
            translateToGroup.Y += 4;

            drawingContext.PushTransform(translateToGroup);
            drawingContext.PushTransform(rotate);
            drawingContext.PushTransform(translateCenterText);
            drawingContext.DrawText(formattedText, new Point(0, 0));
            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }

    public partial class ProbesetDetailTabView : UserControl
    {
        /// <summary>
        /// Code-behind for the graph view; VisualControl is the element handed to printing and
        /// image saving.
        /// </summary>
        public ProbesetDetailTabView()
        {
            InitializeComponent();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            TACResources.Print.PrintHelper.Print(VisualControl, "TAC");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            // The clicked menu item's Tag string is passed along with the visual, so each save
            // menu item supplies its own value; senders that are not MenuItems are ignored.
            TACResources.Print.SaveImageHelper.SaveImage(VisualControl, menuItem.Tag as string);
        }
    }
}
