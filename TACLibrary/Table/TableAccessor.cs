using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TACLibrary.Table
{
	/// <summary>
	/// A result table held in memory, read from the tab-separated part "&lt;table name&gt;.txt".
	/// The part starts with five header lines, one cell per column in each:
	/// column keys, contrast indices (blank for gene-level columns), display names,
	/// <see cref="TableColumnType"/> names and <see cref="TableValueType"/> names.
	/// Every following line is a row; an empty cell is a missing value. The first column holds the
	/// row IDs. A column with the key <see cref="ParentRowColumnKey"/> links each row to its row in the
	/// parent table (pj_table rows to tc_table rows); it is not listed in <see cref="Columns"/>.
	/// </summary>
	internal class TableAccessor : ITableAccessor
	{
		public const string ParentRowColumnKey = "parent_row";

		private static readonly Regex _groupKey = new Regex(@"^group([12])_");

		private readonly TACResult _result;
		private readonly List<ColumnData> _columns = new List<ColumnData>();
		private readonly Dictionary<ColumnIdentifier, ColumnData> _byId = new Dictionary<ColumnIdentifier, ColumnData>();
		private int[] _parentRows;
		private Dictionary<int, int[]> _subRows;

		public TableAccessor(TACResult result, string tableName)
		{
			_result = result;
			TableName = tableName;
			Load();
		}

		public event Action<ITableAccessor, List<TableAccessorColumnChangeEventArgs>> ColumnsChanged;

		public string TableName { get; }

		public string IDColumnKey { get; private set; }

		public int RowCount { get; private set; }

		/// <summary>Set when values or columns changed since the table was read; <see cref="Save"/> then rewrites the part.</summary>
		public bool IsDirty { get; set; }

		public IEnumerable<ColumnInfo> Columns
		{
			get
			{
				lock (_columns)
				{
					return _columns.Select(c => c.Info).ToList();
				}
			}
		}

		public static string GetPartName(string tableName)
		{
			return tableName + ".txt";
		}

		public ITableColumn<T> GetColumn<T>(ColumnIdentifier id, bool inverse = false)
		{
			var column = TryGetColumn<T>(id, inverse);
			if (column == null)
			{
				throw new KeyNotFoundException($"Table {TableName} has no column {id}.");
			}
			return column;
		}

		public ITableColumn<T> TryGetColumn<T>(ColumnIdentifier id, bool inverse = false)
		{
			var data = Find(id, inverse);
			return data == null ? null : new TableColumn<T>(data, this, inverse && IsSigned(id.ColumnKey));
		}

		public ColumnInfo GetColumnInfo(ColumnIdentifier id, bool inverse)
		{
			var data = Find(id, inverse);
			return data == null ? null : data.Info;
		}

		public bool HasColumn(ColumnIdentifier id)
		{
			return Find(id, false) != null;
		}

		public ITableColumn<T> AddColumn<T>(ColumnInfo info)
		{
			lock (_columns)
			{
				ColumnData data;
				if (!_byId.TryGetValue(info.ColumnID, out data))
				{
					data = new ColumnData(info, new string[RowCount]);
					_columns.Add(data);
					_byId.Add(info.ColumnID, data);
					IsDirty = true;
				}
				return new TableColumn<T>(data, this, false);
			}
		}

		public Dictionary<string, int> GetMappings()
		{
			var mappings = new Dictionary<string, int>();
			var ids = _byId[new ColumnIdentifier(IDColumnKey)].Cells;
			for (int i = 0; i < ids.Length; i++)
			{
				if (ids[i] != null && !mappings.ContainsKey(ids[i]))
				{
					mappings.Add(ids[i], i);
				}
			}
			return mappings;
		}

		public int[] GetSubRowIndices(int parentRow)
		{
			if (_parentRows == null)
			{
				return new int[0];
			}
			if (_subRows == null)
			{
				_subRows = Enumerable.Range(0, RowCount).GroupBy(r => _parentRows[r]).ToDictionary(g => g.Key, g => g.ToArray());
			}
			int[] rows;
			return _subRows.TryGetValue(parentRow, out rows) ? rows : new int[0];
		}

		public void RaiseColumnsChangedEvent(List<TableAccessorColumnChangeEventArgs> changes)
		{
			ColumnsChanged?.Invoke(this, changes);
		}

		/// <summary>Writes the table back into its part when it changed.</summary>
		public void Save()
		{
			if (!IsDirty)
			{
				return;
			}
			List<ColumnData> columns;
			lock (_columns)
			{
				columns = _columns.ToList();
			}
			if (_parentRows != null)
			{
				var parents = _parentRows.Select(p => p.ToString(CultureInfo.InvariantCulture)).ToArray();
				columns.Add(new ColumnData(new ColumnInfo(new ColumnIdentifier(ParentRowColumnKey), ParentRowColumnKey, TableColumnType.System, TableValueType.Number, false), parents));
			}
			var text = new StringBuilder();
			AppendLine(text, columns.Select(c => c.Info.ColumnID.ColumnKey));
			AppendLine(text, columns.Select(c => c.Info.ColumnID.ContrastIndex?.ToString(CultureInfo.InvariantCulture)));
			AppendLine(text, columns.Select(c => c.Info.ColumnName));
			AppendLine(text, columns.Select(c => c.Info.ColumnType.ToString()));
			AppendLine(text, columns.Select(c => c.Info.ValueType.ToString()));
			for (int row = 0; row < RowCount; row++)
			{
				AppendLine(text, columns.Select(c => c.Cells[row]));
			}
			_result.WritePart(GetPartName(TableName), Encoding.UTF8.GetBytes(text.ToString()));
			IsDirty = false;
		}

		/// <summary>
		/// Reversed comparison (group 2 against group 1): the signed fold-change and splicing-index
		/// columns change sign, and the group-1 and group-2 columns (keys "group1_…", "group2_…") swap.
		/// A null key (an event column of a result without events) finds nothing.
		/// </summary>
		private ColumnData Find(ColumnIdentifier id, bool inverse)
		{
			if (inverse && id.ColumnKey != null)
			{
				var match = _groupKey.Match(id.ColumnKey);
				if (match.Success)
				{
					var other = match.Groups[1].Value == "1" ? "group2_" : "group1_";
					id = new ColumnIdentifier(other + id.ColumnKey.Substring(match.Length), id.ContrastIndex);
				}
			}
			lock (_columns)
			{
				ColumnData data;
				return _byId.TryGetValue(id, out data) ? data : null;
			}
		}

		private static bool IsSigned(string columnKey)
		{
			return columnKey.StartsWith("fold_change", StringComparison.Ordinal) || columnKey.StartsWith("splice_index", StringComparison.Ordinal);
		}

		private static void AppendLine(StringBuilder text, IEnumerable<string> cells)
		{
			text.Append(string.Join("\t", cells.Select(c => c == null ? string.Empty : c.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '))));
			text.Append('\n');
		}

		private void Load()
		{
			string[][] lines;
			using (var reader = new StreamReader(_result.GetStreamByName(GetPartName(TableName))))
			{
				var all = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
				lines = all.Take(5).Concat(all.Skip(5).Where(l => l.Length > 0)).Select(l => l.Split('\t')).ToArray();
			}
			if (lines.Length < 5)
			{
				throw new InvalidDataException($"Table part {GetPartName(TableName)} has no complete header.");
			}
			RowCount = lines.Length - 5;
			for (int col = 0; col < lines[0].Length; col++)
			{
				var cells = new string[RowCount];
				for (int row = 0; row < RowCount; row++)
				{
					var line = lines[row + 5];
					cells[row] = col < line.Length && line[col].Length > 0 ? line[col] : null;
				}
				var key = lines[0][col];
				if (key == ParentRowColumnKey)
				{
					_parentRows = cells.Select(c => int.Parse(c, CultureInfo.InvariantCulture)).ToArray();
					continue;
				}
				var contrast = Cell(lines[1], col);
				var id = new ColumnIdentifier(key, string.IsNullOrEmpty(contrast) ? (int?)null : int.Parse(contrast, CultureInfo.InvariantCulture));
				var info = new ColumnInfo(id, Cell(lines[2], col) ?? key,
					(TableColumnType)Enum.Parse(typeof(TableColumnType), Cell(lines[3], col) ?? "General"),
					(TableValueType)Enum.Parse(typeof(TableValueType), Cell(lines[4], col) ?? "Unset"),
					true);
				var data = new ColumnData(info, cells);
				_columns.Add(data);
				_byId[id] = data;
			}
			IDColumnKey = lines[0][0];
		}

		private static string Cell(string[] line, int col)
		{
			return col < line.Length && line[col].Length > 0 ? line[col] : null;
		}
	}
}
