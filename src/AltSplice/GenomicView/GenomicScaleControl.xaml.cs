/*
 * Draws the horizontal base-position ruler above the genomic track. MeasureOverride sizes the
 * control to the cluster length times Scale, with a fixed 21 px height. OnRender then draws a tick
 * and a label every 100 px, but only across the scrolled viewport plus a margin, and it joins the
 * drawn ticks with one baseline. On the minus strand the labels count down from the cluster end
 * instead of up from its start. In any view mode other than genomic view the control measures zero
 * width and draws nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using TACLibrary;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public class GenomicScaleControl : Control
    {
        /// <summary>
        /// One frozen pen is shared by every instance; freezing it makes it read-only and lets WPF
        /// use it without change tracking.
        /// </summary>
        private static readonly Pen _gridLinesPen;

        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
                "Scale",
                typeof(double),
                typeof(GenomicScaleControl),
                new FrameworkPropertyMetadata(1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register(
                "ViewMode",
                typeof(GenomicViewMode),
                typeof(GenomicScaleControl),
                new FrameworkPropertyMetadata(GenomicViewMode.GenomicView,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PCProperty =
            DependencyProperty.Register(
                "PC",
                typeof(PsrClusterVM),
                typeof(GenomicScaleControl),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Offset and ViewportWidth only affect rendering, not measure, because scrolling changes
        /// what is drawn but not the ruler's size.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(
                "Offset",
                typeof(double),
                typeof(GenomicScaleControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register(
                "ViewportWidth",
                typeof(double),
                typeof(GenomicScaleControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        static GenomicScaleControl()
        {
            _gridLinesPen = new Pen(Brushes.Gray, 1.0);
            _gridLinesPen.Freeze();
        }
    
        protected override Size MeasureOverride(Size constraint)
        {
            // Width in bases is the cluster length only in genomic view; in any other mode, or
            // with no cluster, the ruler measures 0 wide.
            long width = (PC != null && ViewMode == GenomicViewMode.GenomicView) ? PC.Position.Length : 0;

            var size = new Size(width * Scale, 21);
            // A Scale of infinity would give an infinite desired width, which WPF layout cannot
            // accept, so that case measures as zero width.
            if (double.IsInfinity(size.Width))
            {
                return new Size(0, size.Height);
            }

            return size;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
           var pc = PC;
           double scale = Scale;
           double horizontalOffset = Offset;
           double viewportWidth = ViewportWidth;
           double height = this.RenderSize.Height;
           double width = this.RenderSize.Width;

            // if viewport is <= 100 we don't have enough space to draw anything
           if (pc == null || scale <= 0 || ViewMode != GenomicViewMode.GenomicView || height <= 0 || viewportWidth <= 100)
           {
                return;
           }

           // scaleCalc is the number of bases spanned by one 100 px step. For example, Scale 0.5
           // px per base gives 200 bases per step.
           double scaleCalc = 100 / scale;
           if (pc.Strand == Strand.Minus)
           {
               scaleCalc = -scaleCalc;
           }

           // On the minus strand the ruler starts at End and scaleCalc is negative, so the labels
           // decrease from left to right.
           long startValue = (pc.Strand == Strand.Minus) ? pc.Position.End : pc.Position.Start;
           long endValue = (pc.Strand == Strand.Minus) ? pc.Position.Start : pc.Position.End;

           double? grayLineStart = null;
           double? grayLineEnd = null;

           int i = 0;
           for (var j = 0.0; ; j += 100)
           {
               // i counts every 100 px step, including steps left of the viewport that are not
               // drawn, so the label at x = i*100 is always startValue + i*100/Scale. With start
               // 1000 and 200 bases per step, x = 300 is labelled 1,600.
               var txtValue = startValue + Convert.ToInt64(Math.Round(i * scaleCalc));

               // Ticks are drawn only from 200 px left of the scroll offset, so that labels partly
               // inside the viewport still appear.
               if (j >= horizontalOffset - 200)
               {
                   // If the next tick would fall within two thirds of a step of the right edge, it
                   // is moved to the edge and labelled with endValue. For example, with width 450,
                   // the tick at j = 400 moves to 450 because 400 + 66.7 > 450, and the loop then
                   // ends.
                   if ((j + (200.0 / 3)) > width)
                   {
                       j = (double)width;
                       txtValue = endValue;
                   }

                   if (!grayLineStart.HasValue)
                   {
                       grayLineStart = j;
                   }

                   double x = Math.Round(j);
                   // The 0.5 offsets put the 1 px line on pixel centres so it renders crisply;
                   // each tick runs from y 0.5 to 8.5.
                   drawingContext.DrawLine(_gridLinesPen, new Point(x + 0.5, 0.5), new Point(x + 0.5, 8.5));

                   // Values above 1000 get culture-dependent group separators, so 1600 displays as
                   // "1,600" under an English culture.
                   var ft = new FormattedText((txtValue > 1000) ? txtValue.ToString("#,###") : txtValue.ToString(),
                       CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                       new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), 10, Brushes.Black);

                    drawingContext.DrawText(ft, new Point(Math.Round(j - (ft.Width / 2)), 7)); 
               }

               // The loop stops at the control's right edge or 100 px past the viewport's right
               // side. The stopping j becomes the baseline's end even when no tick was drawn
               // there.
               if ((j >= width) || j > (horizontalOffset + viewportWidth + 100))
               {
                   grayLineEnd = j;
                   break;
               }

               i++;
           }

           // The baseline is skipped when no tick was drawn, for example when the offset lies more
           // than 200 px past the control width.
           if (grayLineStart.HasValue && grayLineEnd.HasValue)
           {
               drawingContext.DrawLine(_gridLinesPen, new Point(Math.Round(grayLineStart.Value) + 0.5, 8.5),
                   new Point(Math.Round(grayLineEnd.Value) + 0.5, 8.5));
           }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public GenomicViewMode ViewMode
        {
            get { return (GenomicViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public PsrClusterVM PC
        {
            get { return (PsrClusterVM)GetValue(PCProperty); }
            set { SetValue(PCProperty, value); }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }
    }
}
