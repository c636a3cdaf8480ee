/*
 * Draws a vertical graph axis using the properties, pen and text format of HorizontalScaleControl.
 * MeasureOverride picks the control's width from the longest tick label plus room for a rotated
 * title. OnRender places the labels right-aligned, from Range.Max at the top down to Range.Min at
 * the bottom, then draws the title turned to read upward.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TACLibrary;
using TACResources.Graph;

namespace TACViewerLibrary.Graph
{
    public class VerticalScaleControl : HorizontalScaleControl
    {
        protected override Size MeasureOverride(Size constraint)
        {
            constraint = base.MeasureOverride(constraint);
            var range = Range;

            var num = NumOfTicks;
            if (num <= 1)
            {
                num = 5;
            }
            var roundTo = (range.Max - range.Min) / (num - 1);

            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            string largestString = string.Empty;
            bool convert = ConvertToLinear;
            for (int i = 0; i < num; i++)
            {
                // The longest label is judged by character count, not drawn width; for a range of
                // 0 to 100 with 5 ticks the candidates are 100, 75, 50, 25 and 0, so "100" sets
                // the width.
                double digit = (range.Max - roundTo * i);
                if (convert)
                    digit = Utils.LogToLinear((float)digit);

                string text = Utils.RoundDoubleToString(digit);
                if (text.Length > largestString.Length)
                {
                    largestString = text;
                }
            }

            double width;
            if (largestString == string.Empty)
                width = 0;
            else
            {
                width = GetFormattedText(largestString, culture).Width + 5;
            }

            var label = Label;
            if(!string.IsNullOrEmpty(label))
            {
                // The returned height is whatever the base measure gave; only the width is
                // replaced.
                width += 23; // height of the label + margin
            }

            constraint.Width = width;

            return constraint;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // render logic - draw text, etc.
            var width = (int)RenderSize.Width;
            var height = (int)RenderSize.Height;
            var range = Range;

            if (width <= 0 || height <= 0)
            {
                return; // nothing to draw
            }

            // Unlike the horizontal scale, fewer than two ticks draws nothing at all, title
            // included.
            var num = NumOfTicks;
            if (num <= 1)
            {
                return;
            }
            bool convert = ConvertToLinear;

            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            if (range.Min != range.Max)
            {
                // Positions run down from the top: a height of 100, a range of 0 to 10 and 3 ticks
                // put 10, 5 and 0 at 0, 50 and 100 pixels, each label centred vertically on its
                // position.
                var ratio = height / (range.Max - range.Min);
                var roundTo = (range.Max - range.Min) / (num - 1);
                Rect? lastLoc = null;
                for (int i = 0; i < num; i++)
                {
                    double digit = Utils.RoundDouble(range.Max - roundTo * i);
                    double pos = Math.Round((range.Max - digit) * ratio);

                    string text;
                    if (convert)
                        text = Utils.RoundDoubleToString(Utils.LogToLinear((float)digit));
                    else
                        text = Utils.RoundDoubleToString(digit);
                    var formattedText = GetFormattedText(text, culture);

                    // Labels are right-aligned 2 pixels from the right edge and skip overlaps the
                    // same way as on the horizontal scale.
                    var loc = new Point(width - formattedText.Width - 5 + 3, pos - formattedText.Height / 2);
                    var loc2 = new Rect(loc.X, loc.Y, formattedText.Width, formattedText.Height);
                    if(lastLoc == null || !loc2.IntersectsWith(lastLoc.Value))
                    {
                        drawingContext.DrawText(formattedText, loc);
                        lastLoc = loc2;
                    }
                    else
                    {
                        lastLoc = null;
                    }
                }
            }

            var label = Label;
            if (!string.IsNullOrEmpty(label))
            {
                var formattedText = GetFormattedText(label, culture);
                // The title is rotated 270 degrees about the control's centre, so its point is
                // given in unrotated coordinates; Pop removes the rotation afterwards.
                drawingContext.PushTransform(new RotateTransform(270, width / 2.0, height / 2.0));
                drawingContext.DrawText(formattedText, new Point(width / 2.0 - formattedText.Width / 2,
                                                                 height / 2.0 - width / 2.0 + 3));
                drawingContext.Pop();
            }
        }
    }
}
