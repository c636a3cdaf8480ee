/*
 * Indexes the results table's rows by gene and tracks which genes pass the current filter.
 * UpdateAllGenes reads every row, including those the filter hides, and builds a map from each
 * gene symbol to its rows, plus the set of all genes. UpdatePassedGenes uses that map to keep the
 * genes that have at least one row passing the filter, each with the row's fold change and p-value
 * for the current contrast. Lookups read whichever map or set was last swapped in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary.Table;
using TACResources.Table;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// Maps the gene symbols of the results table (GeneSymbol, split on ';' and ',') to its rows,
	/// and keeps the genes of the rows that pass the table's current filter with their fold change
	/// and p-value for the current contrast.
	/// </summary>
	public sealed class AnalisysResultsTableIndex
	{
		/// <summary>
		/// A symbol cell can list several genes; for example "TP53; MDM2,CDK2" yields TP53, MDM2
		/// and CDK2 after trimming.
		/// </summary>
		private static readonly char[] SymbolSeparators = { ';', ',' };
		private readonly TableVM _table;
		private Dictionary<string, List<RowVM>> _rowsByGene = new Dictionary<string, List<RowVM>>();

		public AnalisysResultsTableIndex(TableVM table)
		{
			_table = table;
			UpdateAllGenes();
			// UpdatePassedGenes walks _rowsByGene, so UpdateAllGenes must run before it.
			UpdatePassedGenes();
		}

		public HashSet<string> AllGenes { get; private set; }

		public int AllGeneCount => AllGenes.Count;

		/// <summary>
		/// Replaced as a whole on each update, so readers on other threads see one consistent set.
		/// </summary>
		public Dictionary<string, PathwayGeneVM> PassedGenes { get; private set; }

		public bool ContainsGene(string gene)
		{
			return gene != null && AllGenes.Contains(gene);
		}

		/// <summary>
		/// Null when the gene has no row that passes the filter.
		/// </summary>
		public PathwayGeneVM GetPassedGeneData(string gene)
		{
			PathwayGeneVM data;
			return gene != null && PassedGenes.TryGetValue(gene, out data) ? data : null;
		}

		public IEnumerable<string> GetGenesByRows(IEnumerable<RowVM> rows)
		{
			ITableColumn<string> column = GetGeneSymbolColumn();
			return rows.SelectMany(row => GetGenes(column, row)).Distinct();
		}

		public List<RowVM> GetRowsByGenes(string[] genes)
		{
			// Genes not in the index are skipped, and Distinct drops a row that lists more than
			// one of the requested genes.
			return genes.Where(_rowsByGene.ContainsKey).SelectMany(gene => _rowsByGene[gene]).Distinct().ToList();
		}

		public void UpdateAllGenes()
		{
			// The map is built in a local and assigned at the end, so the previous index stays
			// whole until the new one is complete.
			var rowsByGene = new Dictionary<string, List<RowVM>>();
			ITableColumn<string> column = GetGeneSymbolColumn();
			foreach (RowVM row in _table.FullCollection)
			{
				foreach (string gene in GetGenes(column, row))
				{
					List<RowVM> rows;
					if (!rowsByGene.TryGetValue(gene, out rows))
						rowsByGene[gene] = rows = new List<RowVM>();
					rows.Add(row);
				}
			}
			_rowsByGene = rowsByGene;
			AllGenes = new HashSet<string>(rowsByGene.Keys);
		}

		public void UpdatePassedGenes()
		{
			ContrastVM contrast = _table.CurrentContrast;
			// With no current contrast, both columns are null and every value becomes NaN; genes
			// still pass, but with NaN fold change and p-value.
			ITableColumn<float> foldChange = GetContrastColumn("fold_change", contrast);
			ITableColumn<float> pValue = GetContrastColumn("contrast_pval", contrast);
			var passed = new Dictionary<string, PathwayGeneVM>();
			foreach (KeyValuePair<string, List<RowVM>> gene in _rowsByGene)
			{
				List<PathwayRowData> rows = gene.Value.Where(row => row.PassedFilter)
					.Select(row => new PathwayRowData(row, GetValue(foldChange, row), GetValue(pValue, row)))
					.ToList();
				// A gene whose rows all fail the filter gets no entry, so GetPassedGeneData
				// returns null for it.
				if (rows.Count > 0)
					passed[gene.Key] = new PathwayGeneVM(rows);
			}
			PassedGenes = passed;
		}

		private ITableColumn<string> GetGeneSymbolColumn()
		{
			return _table.TableAccessor.TryGetColumn<string>(new ColumnIdentifier("GeneSymbol", null));
		}

		private ITableColumn<float> GetContrastColumn(string key, ContrastVM contrast)
		{
			return contrast == null ? null : _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier(key, contrast.ContrastIndex), contrast.Inverse);
		}

		private static IEnumerable<string> GetGenes(ITableColumn<string> column, RowVM row)
		{
			string symbols;
			// A missing column, a missing cell or a null cell yields no genes, so that row is
			// indexed under none.
			if (column == null || !column.TryGetValue(row.RowIndex, out symbols) || symbols == null)
				return Enumerable.Empty<string>();
			return symbols.Split(SymbolSeparators, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0);
		}

		private static float GetValue(ITableColumn<float> column, RowVM row)
		{
			float value;
			return column != null && column.TryGetValue(row.RowIndex, out value) ? value : float.NaN;
		}
	}
}
