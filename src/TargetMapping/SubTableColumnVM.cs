/*
 * Wraps an existing column view model so a second table can show the same column. The identity and
 * sub-row flags and the typed value retrievers are all forwarded to the source column, so cells
 * read the source's data rather than their own. The constructor copies the source's info, name and
 * color index and turns filtering off. Cells use the bucket cell factory when the column key is
 * "TargetBuckets", and the base factory otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TACLibrary.Table;
using TACLibrary.Table.Models;
using TACResources.Table;

namespace TACViewerLibrary.TargetMapping
{
    public class SubTableColumnVM : ColumnVM
    {
        /// <summary>
        /// The column this one mirrors. It is set once in the constructor and read by every
        /// forwarding override.
        /// </summary>
        public ColumnVM SourceColumn { get; private set; }

        public override bool IsIDColumn
        {
            get { return this.SourceColumn.IsIDColumn; }
        }

        public override bool IsSubRowColumn
        {
            get { return this.SourceColumn.IsSubRowColumn; }
        }
        
        /// <summary>
        /// A null source column throws here, because the base call reads its ColumnInfo and
        /// ColumnName before the body runs. The base constructor receives null as its first
        /// argument.
        /// </summary>
        public SubTableColumnVM(ColumnVM sourceCol, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts)
            : base(null, sourceCol.ColumnInfo, sourceCol.ColumnName, onCopyColumn, contrasts)
        {
            this.SourceColumn = sourceCol;
            this.ColorIndex = sourceCol.ColorIndex;
            // Filtering is switched off for the mirrored column, whatever the source column
            // allows.
            this.Filterable = false;
            this.ColumnName = sourceCol.ColumnName;

        }

        public override IValueRetriever<string> GetStringValueRetriever(bool includeAllPrecision = false)
        {
            return this.SourceColumn.GetStringValueRetriever(includeAllPrecision);
        }

        public override IValueRetriever<float> GetFloatValueRetriever()
        {
            return this.SourceColumn.GetFloatValueRetriever();
        }

        public override IValueRetriever<double> GetDoubleValueRetriever()
        {
            return this.SourceColumn.GetDoubleValueRetriever();
        }

        public override IValueRetriever<int> GetIntValueRetriever()
        {
            return this.SourceColumn.GetIntValueRetriever();
        }

        public override IValueRetriever<long> GetLongValueRetriever()
        {
            return this.SourceColumn.GetLongValueRetriever();
        }

        public override IValueRetriever<bool> GetBoolValueRetriever()
        {
            return this.SourceColumn.GetBoolValueRetriever();
        }

        public override IValueRetriever<ICustomColumnValue> GetCustomValueRetriever()
        {
            return this.SourceColumn.GetCustomValueRetriever();
        }

        public override FrameworkElementFactory GetCellFactory(TableVM table)
        {
            // The key comparison is an exact, case-sensitive string match.
            if (this.ColumnID.ColumnKey == "TargetBuckets")
            {
                return BucketColumnVM.GetBucketsCellFactory(this, table);
            }
            else
            {
                return base.GetCellFactory(table);
            }
        }
    }
}
