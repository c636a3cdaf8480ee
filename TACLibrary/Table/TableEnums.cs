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
		QCMetric,
		FlagColumn,
		System,
	}

	/// <summary>
	/// Kind of values in a column: Number marks plottable columns; String, Enum and Character mark categorical ones.
	/// </summary>
	public enum TableValueType
	{
		Unset,
		Boolean,
		Character,
		Enum,
		Number,
		String,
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
