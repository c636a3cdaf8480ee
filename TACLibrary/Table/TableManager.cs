using System.Collections.Generic;
using System.Linq;

namespace TACLibrary.Table
{
	/// <summary>
	/// The tables of a result: sample_table, tc_table and the optional pj_table (tc_table's sub-table).
	/// A table is read on first use.
	/// </summary>
	public class TableManager
	{
		private static readonly string[] _tableNames = { "sample_table", "tc_table", "pj_table" };

		private readonly TACResult _result;
		private readonly Dictionary<string, TableAccessor> _tables = new Dictionary<string, TableAccessor>();

		internal TableManager(TACResult result)
		{
			_result = result;
		}

		/// <summary>The tables present in the result.</summary>
		public IEnumerable<ITableAccessor> Tables
		{
			get { return _tableNames.Select(GetTableAccessor).Where(t => t != null).ToList(); }
		}

		/// <summary>The named table, or null when the result has none.</summary>
		public ITableAccessor GetTableAccessor(string tableName)
		{
			lock (_tables)
			{
				TableAccessor table;
				if (!_tables.TryGetValue(tableName, out table) && _result.PartExists(TableAccessor.GetPartName(tableName)))
				{
					table = new TableAccessor(_result, tableName);
					_tables.Add(tableName, table);
				}
				return table;
			}
		}

		internal void Save()
		{
			lock (_tables)
			{
				foreach (var table in _tables.Values)
				{
					table.Save();
				}
			}
		}
	}
}
