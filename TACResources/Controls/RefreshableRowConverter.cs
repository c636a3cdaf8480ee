using System;
using System.Globalization;
using System.Windows.Data;
using TACResources.Table;

namespace TACResources.Controls
{
	/// <summary>
	/// Multi-binding converter for a table cell: the first value is the row, the others (such as
	/// the column's refresh flag) only make the binding re-read the row's value when they change.
	/// </summary>
	public class RefreshableRowConverter<T> : IMultiValueConverter
	{
		private readonly IValueRetriever<T> _retriever;

		public RefreshableRowConverter(IValueRetriever<T> retriever)
		{
			_retriever = retriever;
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			T value;
			var row = values.Length > 0 ? values[0] as IRow : null;
			if (row == null || _retriever == null || !_retriever.TryGetValue(row, out value))
				return null;
			return value;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
