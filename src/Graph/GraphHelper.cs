/*
 * Rounds graph axis ranges to tidy bounds and raises them to a floor. RoundToNiceRange picks a
 * decimal precision from the size of one tick step. Round then snaps Min down and Max up to a
 * multiple of 5 in the last kept decimal, through RoundToNiceNumber, so the range only widens.
 */
using System;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACResources.Graph;

namespace TACViewerLibrary.Graph
{
    public static class GraphHelper
    {
        public static GraphRange RoundToNiceRange(GraphRange range, int numOfTicks)
        {
            // Example: a range of 0 to 0.37 with 5 ticks gives a step of 0.074, so two decimals
            // are kept and the result is 0 to 0.4; a step below 0.0001 leaves the range unchanged.
            double tickVal = (range.Max - range.Min) / numOfTicks;
            if (tickVal >= 1.0)
            {
                return new GraphRange(Math.Floor(range.Min), Math.Ceiling(range.Max));
            }
            else if (tickVal >= 0.1)
            {
                return Round(range, 1);
            }
            else if (tickVal >= 0.01)
            {
                return Round(range, 2);
            }
            else if (tickVal >= 0.001)
            {
                return Round(range, 3);
            }
            else if (tickVal >= 0.0001)
            {
                return Round(range, 4);
            }
            return range;
        }

        private static GraphRange Round(GraphRange range, int numberOfDecimal)
        {
            return new GraphRange(
                RoundToNiceNumber(range.Min, numberOfDecimal, false),
                RoundToNiceNumber(range.Max, numberOfDecimal, true)
                );
        }

        private static double RoundToNiceNumber(double value, int numberOfDecimal, bool roundUp)
        {
            // A negative value is rounded by its magnitude with the direction flipped, so rounding
            // -0.37 down at two decimals yields -0.4.
            bool negative = value < 0;
            if (negative)
            {
                value = Math.Abs(value);
                roundUp = !roundUp; // flip
            }
            double decimalVal = Math.Pow(10, numberOfDecimal);
            double scaled = value * decimalVal;
            // The loops correct whichever way Math.Round went: a scaled 37 rounds to 35, and
            // rounding up then steps it to 40.
            double rounded = Math.Round(scaled / 5) * 5;
            if (roundUp)
            {
                while (rounded < scaled)
                {
                    rounded += 5;
                }
            }
            else
            {
                while (rounded > scaled)
                {
                    rounded -= 5;
                }
            }
            return negative ? -rounded / decimalVal : rounded / decimalVal;
        }

        /// <summary>
        /// Both ends are raised to at least minRange, and an empty result is widened by one, so -3
        /// to -1 with minRange 0 becomes 0 to 1.
        /// </summary>
        public static GraphRange CapRange(GraphRange range, double minRange)
        {
            var min = range.Min < minRange ? minRange : range.Min;
            var max = range.Max < minRange ? minRange : range.Max;
            range = new GraphRange(min, max);
            if (range.Min == range.Max)
            {
                range = new GraphRange(range.Min, range.Max + 1);
            }
            return range;
        }
    }
}
