using System;
using System.Linq;

namespace TACLibrary.GeneList
{
	/// <summary>
	/// A gene list saved in a result: a named set of tc_table row indices.
	/// </summary>
	public class TACResultGeneList
	{
		private int[] _rows;

		internal TACResultGeneList(TACGeneListInfo info, int[] rows)
		{
			Info = info;
			SetRows(rows);
		}

		/// <summary>Raised after a rename or a change of rows.</summary>
		public event Action<TACResultGeneList> Updated;

		public TACGeneListInfo Info { get; }

		/// <summary>The tc_table row indices, ascending.</summary>
		public int[] GetRows()
		{
			return _rows.ToArray();
		}

		public void AddRows(int[] rows)
		{
			SetRows(_rows.Concat(rows).ToArray());
			Updated?.Invoke(this);
		}

		public void RemoveRows(int[] rows)
		{
			SetRows(_rows.Except(rows).ToArray());
			Updated?.Invoke(this);
		}

		public void Update(string newName, int[] rows)
		{
			Info.Name = newName;
			SetRows(rows);
			Updated?.Invoke(this);
		}

		private void SetRows(int[] rows)
		{
			_rows = rows.Distinct().OrderBy(r => r).ToArray();
			Info.Count = _rows.Length;
		}
	}
}
