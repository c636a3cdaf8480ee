/*
 * Each column keeps its values as the text cells that are saved, and parses them into a typed
 * array the first time a value type is asked for. TableColumn<T> views share one ColumnData; every
 * write updates the typed array and the text cell together, and flags the owning TableAccessor
 * dirty so its Save rewrites the part.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace TACLibrary.Table
{
	/// <summary>
	/// Values of one column as stored in the table part: text cells (null = missing), plus the
	/// cells parsed into the value type last asked for.
	/// </summary>
	internal class ColumnData
	{
		/// <summary>
		/// Typed cache for the last type read, with _has marking rows that hold a value; reading
		/// another type reparses from Cells.
		/// </summary>
		private Array _typed;
		private bool[] _has;

		public ColumnData(ColumnInfo info, string[] cells)
		{
			Info = info;
			Cells = cells;
		}

		public ColumnInfo Info { get; }

		public string[] Cells { get; }

		public bool TryGet<T>(int row, out T value)
		{
			// The lock keeps the typed cache, _has and Cells consistent across threads.
			lock (this)
			{
				var typed = GetTyped<T>();
				value = typed[row];
				return _has[row];
			}
		}

		public void Set<T>(int row, T value, bool missing)
		{
			lock (this)
			{
				var typed = GetTyped<T>();
				typed[row] = value;
				_has[row] = !missing;
				// Cells changes too, so a later read as another type and the saved text both see
				// the write; missing becomes null, an empty cell.
				Cells[row] = missing ? null : Format(value);
			}
		}

		private T[] GetTyped<T>()
		{
			var typed = _typed as T[];
			if (typed == null)
			{
				typed = new T[Cells.Length];
				_has = new bool[Cells.Length];
				// A null converter tells TryParse to take the string cell as it is.
				var converter = typeof(T) == typeof(string) ? null : TypeDescriptor.GetConverter(typeof(T));
				for (int i = 0; i < Cells.Length; i++)
				{
					_has[i] = TryParse(Cells[i], converter, out typed[i]);
				}
				_typed = typed;
			}
			return typed;
		}

		private static bool TryParse<T>(string cell, TypeConverter converter, out T value)
		{
			value = default(T);
			if (cell == null)
			{
				return false;
			}
			if (converter == null)
			{
				value = (T)(object)cell;
				return true;
			}
			// Booleans also accept "1" and "0", besides what the converter parses.
			if (typeof(T) == typeof(bool) && (cell == "1" || cell == "0"))
			{
				value = (T)(object)(cell == "1");
				return true;
			}
			// A cell that fails to parse counts as missing, with default(T).
			try
			{
				value = (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, cell);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The "R" format round-trips floats and doubles, so rereading gives the same number.
		/// </summary>
		internal static string Format(object value)
		{
			if (value is float)
			{
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			}
			if (value is double)
			{
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			}
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A typed view of a <see cref="ColumnData"/>; with <c>negate</c> set, numbers are read and written
	/// with the opposite sign (fold changes of a reversed comparison).
	/// </summary>
	internal class TableColumn<T> : ITableColumn<T>
	{
		private readonly ColumnData _data;
		private readonly TableAccessor _owner;
		private readonly bool _negate;

		public TableColumn(ColumnData data, TableAccessor owner, bool negate)
		{
			_data = data;
			_owner = owner;
			// Only float and double columns are negated; Negate's casts rely on this.
			_negate = negate && (typeof(T) == typeof(float) || typeof(T) == typeof(double));
		}

		public string ColumnName
		{
			get { return _data.Info.ColumnName; }
		}

		public void Save()
		{
			// This only flags the owner; TableAccessor.Save does the writing.
			_owner.IsDirty = true;
		}

		public void RemoveValue(int rowIndex)
		{
			_data.Set(rowIndex, default(T), true);
			_owner.IsDirty = true;
		}

		public bool TryGetValue(int rowIndex, out T value)
		{
			if (!_data.TryGet(rowIndex, out value))
			{
				return false;
			}
			// Missing values stay default and are not negated.
			value = Negate(value);
			return true;
		}

		/// <summary>A null value (for reference types) makes the row's value missing.</summary>
		public void SetValue(int rowIndex, T value)
		{
			// For value types the null test is false, so only RemoveValue makes their rows
			// missing.
			_data.Set(rowIndex, Negate(value), value == null);
			_owner.IsDirty = true;
		}

		public void SetValues(T[] values)
		{
			// Writes values.Length rows from row 0; null entries, such as rows an annotation file
			// lacks, become missing.
			for (int i = 0; i < values.Length; i++)
			{
				_data.Set(i, Negate(values[i]), values[i] == null);
			}
			_owner.IsDirty = true;
		}

		private T Negate(T value)
		{
			if (!_negate)
			{
				return value;
			}
			if (value is float)
			{
				// With negation, a stored 1.5 reads as -1.5, and writing -1.5 stores 1.5.
				return (T)(object)(-(float)(object)value);
			}
			return (T)(object)(-(double)(object)value);
		}
	}
}
