/*
 * Exposes a sample threshold as a boolean analysis column in a table. The column's identifier and
 * name come from the threshold. Its values are obtained by asking the threshold for a column over
 * the bound table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TACLibrary.Table;
using TACLibrary.Threshold;
using TACResources.Table;

namespace TACViewerLibrary.Sample
{
    public class ThresholdColumnVM : ColumnVM
    {
        private readonly SampleThreshold _threshold;
        public ThresholdColumnVM(ITableAccessor table, SampleThreshold threshold, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts)
            : base(table, new ColumnInfo(threshold.ColID, threshold.Name, TableColumnType.Analysis, TableValueType.Boolean, true), threshold.Name, onCopyColumn, contrasts)
        {
            this._threshold = threshold;
        }

        protected override ColumnStringConverter GetConverter(bool includeAllPrecision)
        {
            // The precision flag is ignored, and values are always formatted by
            // PassOutColumnStringConverter.
            return PassOutColumnStringConverter.Instance;
        }
        protected override ITableColumn<T> GetTableColumn<T>()
        {
            // With no table bound, an empty column carrying this column's info is returned and the
            // threshold is not queried.
            if (_table == null)
                return new EmptyTableColumn<T>(this.ColumnInfo);
            var input = _threshold.GetColumn(_table);
            if (input is ITableColumn<T>)
                return (ITableColumn<T>) input;
            // A column whose element type does not match T is treated as an error, and the message
            // names both types.
            throw new Exception(string.Format("Unable to cast typeof {0} to {1}", input.GetType().ToString(), typeof(T).ToString()));
        }
    }
}
