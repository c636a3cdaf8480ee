using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TACLibrary.Table
{
	/// <summary>
	/// Copies columns of an annotation file into a table. The file is comma-separated text: a
	/// header block of "#%key=value" lines, a line of column names, then one line per row whose ID
	/// is in the "transcript_cluster_id" (transcript level) or "probeset_id" (probe-set level)
	/// column, else in the first column. A cell holds assignments separated by "///", each made
	/// of subfields separated by "//".
	/// </summary>
	public static class AnnotationColumnCreator
	{
		private const string AssignmentSeparator = "///";
		private const string SubfieldSeparator = "//";

		/// <summary>
		/// Adds each column (or refreshes its values when the table has it already) as a string
		/// column keyed <see cref="AnnotationColumnInfo.ColumnKey"/>. Rows the file lacks get no
		/// value. With <paramref name="allAssignments"/> false only the first assignment of a cell
		/// is kept, otherwise all are, joined by " /// ". A requested column that the file lacks
		/// throws, unless <paramref name="skipMissingColumns"/> is set.
		/// </summary>
		public static void CreateAnnotationColumns(ITableAccessor target, string annotationFilePath, bool transcriptLevel,
			List<AnnotationColumnInfo> columns, bool allAssignments, bool skipMissingColumns)
		{
			using (var reader = new StreamReader(new FileStream(annotationFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				Dictionary<string, string> headerLines;
				List<string> names = Utils.ParseLine(Utils.SkipHeaders(reader, out headerLines), ',');
				int idIndex = Math.Max(0, names.FindIndex(n => n.Equals(transcriptLevel ? "transcript_cluster_id" : "probeset_id", StringComparison.OrdinalIgnoreCase)));

				var found = new List<KeyValuePair<AnnotationColumnInfo, int>>();
				foreach (var column in columns)
				{
					int index = column.FileColumnIndex >= 0 ? column.FileColumnIndex
						: names.FindIndex(n => n.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));
					if (index < 0 && !skipMissingColumns)
					{
						throw new InvalidDataException(string.Format("The annotation file has no column \"{0}\".", column.ColumnName));
					}
					if (index >= 0)
					{
						found.Add(new KeyValuePair<AnnotationColumnInfo, int>(column, index));
					}
				}

				var values = found.Select(c => new string[target.RowCount]).ToArray();
				Dictionary<string, int> rows = target.GetMappings();
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					List<string> fields = Utils.ParseLine(line, ',');
					int row;
					if (idIndex >= fields.Count || !rows.TryGetValue(fields[idIndex], out row))
					{
						continue;
					}
					for (int i = 0; i < found.Count; i++)
					{
						int index = found[i].Value;
						values[i][row] = index < fields.Count ? GetValue(fields[index], found[i].Key.SubfieldIndex, allAssignments) : null;
					}
				}

				for (int i = 0; i < found.Count; i++)
				{
					var info = found[i].Key;
					var column = target.AddColumn<string>(new ColumnInfo(new ColumnIdentifier(info.ColumnKey), info.ColumnDisplayName,
						TableColumnType.Annotation, TableValueType.String, true, info.GUID));
					column.SetValues(values[i]);
					column.Save();
				}
			}
		}

		/// <summary>The cell value to store, or null for an empty cell ("---" marks one in these files).</summary>
		private static string GetValue(string cell, int subfieldIndex, bool allAssignments)
		{
			cell = cell.Trim();
			if (cell.Length == 0 || cell == "---")
			{
				return null;
			}
			IEnumerable<string> assignments = cell.Split(new[] { AssignmentSeparator }, StringSplitOptions.None).Select(a => a.Trim());
			if (!allAssignments)
			{
				assignments = assignments.Take(1);
			}
			if (subfieldIndex >= 0)
			{
				assignments = assignments.Select(a =>
				{
					string[] subfields = a.Split(new[] { SubfieldSeparator }, StringSplitOptions.None);
					return subfieldIndex < subfields.Length ? subfields[subfieldIndex].Trim() : string.Empty;
				});
			}
			string value = string.Join(" " + AssignmentSeparator + " ", assignments);
			return value.Length == 0 ? null : value;
		}
	}
}
