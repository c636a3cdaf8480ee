using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary.Table;

namespace TACResources.Table
{
	/// <summary>
	/// Reads one value of a column for a row; false when the row has no value.
	/// </summary>
	public interface IValueRetriever<T>
	{
		bool TryGetValue(IRow row, out T value);
	}

	/// <summary>
	/// A value of a column that is not read from a table (drawn by its own cell); compared for sorting.
	/// </summary>
	public interface ICustomColumnValue
	{
	}

	/// <summary>
	/// Reads the values of a table column by row index.
	/// </summary>
	public class ValueRetriever<T> : IValueRetriever<T>
	{
		private readonly ITableColumn<T> _column;

		public ValueRetriever(ITableColumn<T> column)
		{
			_column = column;
		}

		public bool TryGetValue(IRow row, out T value)
		{
			if (_column == null || row == null)
			{
				value = default(T);
				return false;
			}
			return _column.TryGetValue(row.RowIndex, out value);
		}
	}

	/// <summary>
	/// A column with no values, for a column that has no table to read from.
	/// </summary>
	public class EmptyTableColumn<T> : ITableColumn<T>
	{
		private readonly ColumnInfo _info;

		public EmptyTableColumn(ColumnInfo info)
		{
			_info = info;
		}

		public string ColumnName { get { return _info.ColumnName; } }

		public void Save()
		{
		}

		public void RemoveValue(int rowIndex)
		{
		}

		public bool TryGetValue(int rowIndex, out T value)
		{
			value = default(T);
			return false;
		}

		public void SetValue(int rowIndex, T value)
		{
		}

		public void SetValues(T[] values)
		{
		}
	}

	/// <summary>
	/// Reads a value with another retriever and converts it.
	/// </summary>
	internal class ConvertingRetriever<TSource, T> : IValueRetriever<T>
	{
		private readonly IValueRetriever<TSource> _source;
		private readonly Func<TSource, T> _convert;

		public ConvertingRetriever(IValueRetriever<TSource> source, Func<TSource, T> convert)
		{
			_source = source;
			_convert = convert;
		}

		public bool TryGetValue(IRow row, out T value)
		{
			TSource source;
			if (_source.TryGetValue(row, out source))
			{
				value = _convert(source);
				return true;
			}
			value = default(T);
			return false;
		}
	}

	/// <summary>
	/// Reads a sub-row column: a sub-row directly; a parent row through its filtered sub-rows, either the
	/// first value found or, when joining, the distinct texts joined by "; ".
	/// </summary>
	internal class ParentRowRetriever<T> : IValueRetriever<T>
	{
		private readonly IValueRetriever<T> _subRowRetriever;
		private readonly bool _join;

		public ParentRowRetriever(IValueRetriever<T> subRowRetriever, bool join)
		{
			_subRowRetriever = subRowRetriever;
			_join = join;
		}

		public bool TryGetValue(IRow row, out T value)
		{
			var parent = row as ParentRowVM;
			if (parent == null)
			{
				return _subRowRetriever.TryGetValue(row, out value);
			}
			var values = new List<T>();
			foreach (var subRow in parent.FilteredSubRows)
			{
				T subValue;
				if (_subRowRetriever.TryGetValue(subRow, out subValue))
				{
					if (!_join)
					{
						value = subValue;
						return true;
					}
					values.Add(subValue);
				}
			}
			value = default(T);
			if (values.Count == 0)
			{
				return false;
			}
			value = (T)(object)string.Join("; ", values.Distinct());
			return true;
		}
	}
}
