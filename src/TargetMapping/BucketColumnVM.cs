/*
 * Defines a non-filterable table column whose cells show one Buckets value per row. The column
 * holds an array of Buckets indexed by row index, and BucketsValueRetriever looks each row's entry
 * up in that array. The cell factory binds a TargetBucketsCell to the value that retriever
 * returns. Buckets holds nine integer counts, orders by their sum and prints them separated by
 * semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TACLibrary.Analysis;
using TACLibrary.Table;
using TACLibrary.Threshold;
using TACLibrary.Utilities;
using TACResources;
using TACResources.Controls;
using TACResources.Table;

namespace TACViewerLibrary.TargetMapping
{
	public class BucketColumnVM : ColumnVM
	{
		public Buckets[] Data { get; private set; }

		/// <summary>
		/// The column has no table accessor, and its values come only from the array. Each instance
		/// gets a new Guid string in its ColumnInfo.
		/// </summary>
		public BucketColumnVM(Buckets[] data, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts)
			: base(tableAccessor:	null, 
				columnInfo:			new ColumnInfo(new ColumnIdentifier("TargetBuckets"), "TargetBuckets", TableColumnType.Annotation, TableValueType.Unset, false, Guid.NewGuid().ToString()), 
				filterName:			"Target Data Range", 
				onCopyColumn:		onCopyColumn, 
				contrasts:			contrasts)
		{
			Data = data;
			Filterable = false;
		}

		public override FrameworkElementFactory GetCellFactory(TableVM table)
		{
			return GetBucketsCellFactory( this, table );
		}

		/// <summary>
		/// Each cell binds two sources: the row itself, once, and the column's RefreshFlag, one
		/// way. A change to RefreshFlag makes the converter call the retriever again for that row.
		/// The tooltip duration of 600000 ms is ten minutes.
		/// </summary>
		public static FrameworkElementFactory GetBucketsCellFactory( ColumnVM column, TableVM table )
		{
			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TargetBucketsCell));
			MultiBinding multi = new MultiBinding();
			multi.Bindings.Add(new Binding() { Mode = BindingMode.OneTime });
			multi.Bindings.Add(new Binding("RefreshFlag") { Mode = BindingMode.OneWay, Source = column });
			multi.Converter = new RefreshableRowConverter<ICustomColumnValue>(column.GetCustomValueRetriever());
			factory.SetBinding(TargetBucketsCell.DataProperty, multi);
			factory.SetValue(System.Windows.Controls.ToolTipService.ShowDurationProperty, 600000);
			return factory;
		}

		public override IValueRetriever<ICustomColumnValue> GetCustomValueRetriever()
		{
			return new BucketsValueRetriever(Data);
		}
	}
	public class Buckets : ICustomColumnValue, IComparable, IComparable<Buckets>
	{
		private static readonly string SEPARATOR = "; ";

		public readonly int[] Values;
		/// <summary>
		/// HALF, 4, is the middle index of buckets 0 to 8.
		/// </summary>
		public const int BUCKET_COUNT = 9;
		public const int HALF = 4;

		public Buckets()
		{
			Values = new int[BUCKET_COUNT];
		}

		public int CompareTo( object obj )
		{
			return CompareTo(obj as Buckets);
		}

		public int GetSum()
		{
			return Values.Sum();
		}

		/// <summary>
		/// Orders by total count only, so different spreads with equal sums compare as equal, and
		/// null counts as smaller. For example, a sum of 1 against a sum of 2 gives a negative
		/// result.
		/// </summary>
		public int CompareTo( Buckets other )
		{
			if ( other == null )
				return 1;
			else
				return GetSum().CompareTo( other.GetSum() );
		}

		/// <summary>
		/// For example, counts 1, 2 and then seven zeros print as "1; 2; 0; 0; 0; 0; 0; 0; 0".
		/// </summary>
		public override string ToString()
		{
			return string.Join( SEPARATOR, Values );
		}
	}

	public class BucketsValueRetriever : IValueRetriever<ICustomColumnValue>
	{
		private readonly Buckets[] _values;

		public BucketsValueRetriever(Buckets[] values)
		{
			_values = values;
		}

		/// <summary>
		/// A null entry gives false. The row's RowIndex must be inside the array, or the lookup
		/// throws.
		/// </summary>
		public bool TryGetValue( IRow row, out ICustomColumnValue value )
		{
			value = _values[row.RowIndex];
			return value != null;
		}
	}
}
