namespace TACLibrary.Table
{
	/// <summary>
	/// What a column holds, as the viewer groups and formats it.
	/// </summary>
	public enum TableColumnType
	{
		General,
		Name,
		String,
		Number,
		Gene,
		Annotation,
		ExternalAnnotation,
		Analysis,
		Fold,
		Signal,
		Position,
		List,
		Enumeration,
		FactorText,
		FlagColumn,
		System,
		/// <summary>Number is another name of QCMetric: the sample table's default view shows the QC metrics as
		/// QCMetric columns, its QC metrics view as Number columns.</summary>
		QCMetric = Number,
	}

	/// <summary>
	/// Kind of values in a column: Number marks plottable columns; String, Enum and Character mark categorical ones.
	/// Character is another name of String: the clustering plot offers the sample text columns as Character,
	/// the box plot and line graphs as String, and a table may name either.
	/// </summary>
	public enum TableValueType
	{
		Unset,
		Boolean,
		Enum,
		Number,
		String,
		Character = String,
		Text,
	}

	/// <summary>
	/// What happened to a column in a <see cref="ITableAccessor.ColumnsChanged"/> notification.
	/// </summary>
	public enum TableAccessorColumnEvent
	{
		Added,
		Updated,
		InsertDelete,
		ValueChanged,
	}
}
