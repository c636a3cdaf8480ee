/*
 * Holds one probeset's splicing statistics and per-condition signals, optionally tied to a table
 * row, and turns them into a display value, a string and a color. A negative display mode index
 * selects the splicing index, while an index of zero or above selects that entry of Signals.
 * GetColor uses a fixed color when there is no row or no condition is marked expressed, and
 * otherwise maps GetValue through the given color map.
 */
using System.Windows;
using System.Windows.Media;

using TACResources.ColorScale;
using TACResources.Table;

namespace TACViewerLibrary.AltSplice {
    public abstract class ProbesetVM {
        private readonly RowVM _row;

        public string ID { get; protected set; }
        public RowVM Row { get { return _row; } }
        public int RowIndex { get { return _row.RowIndex;  } }

        /// <summary>
        /// False when the constructor received a null row, in which case IsSignificant also returns
        /// false.
        /// </summary>
        public bool HasData { get { return _row != null; } }
        public bool IsSelected { get; set; }

      
        /// <summary>
        /// NaN marks a statistic that has not been set.
        /// </summary>
        public float FoldChange = float.NaN;
        public float SplicingIndex = float.NaN;
        public float PValue = float.NaN;
        public float FDRPValue = float.NaN;
        public float EventScore = float.NaN;
        public float[] SampleSignals;
        public float[] SampleDabgs;

        public float[] Signals;
        public float[] NormalizedSignals;
        public string EventName;
        public bool[] IsExpressedValues;

        public string SplicingIndex_String;
        public string[] Signal_Strings;

        public ProbesetVM(RowVM row) {
            _row = row;
        }

        public bool IsSignificant {
            get {
                if (_row == null) {
                    return false;
                }
                return _row.PassedFilter;
            }
        }

        public bool IsExpressedInAtleastOneCondition {
            get {
                // A null array counts as not expressed, so GetColor then returns the no-data
                // color.
                if (IsExpressedValues != null) {
                    foreach (bool isExpressedValue in IsExpressedValues) {
                        if (isExpressedValue) {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// With three signals, index 2 returns the third string, while index 3 falls through to
        /// null.
        /// </summary>
        public string GetValueString(int displayModeIndex) {
            if (displayModeIndex < 0) {
                return SplicingIndex_String;
            } else {
                if (Signals != null && displayModeIndex < Signals.Length) {
                    return Signal_Strings[displayModeIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetValueString: index -1 returns SplicingIndex, and an index past the end of
        /// Signals returns NaN.
        /// </summary>
        public float GetValue(int displayModeIndex) {
            if (displayModeIndex < 0) {
                return SplicingIndex;
            } else {
                if (Signals != null && displayModeIndex < Signals.Length) {
                    return Signals[displayModeIndex];
                }
            }
            return float.NaN;
        }

        public Color GetColor(FloatColorMap colorMap, int displayModeIndex) {
            if (!HasData || !IsExpressedInAtleastOneCondition) return VisualizationConstants.NoDataOrNotExpressedColor;
            return colorMap.GetColor(GetValue(displayModeIndex));
        }
    }
}
