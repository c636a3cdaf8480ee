/*
 * Writes pathway metrics as delimited text. CreateWriter picks CSV for a ".csv" extension and TSV
 * otherwise, and subclasses supply the delimiters and the value format. BeginWrite writes the
 * header, StartRow clears an eight-cell buffer, the Write methods fill cells, EndRow writes the
 * joined row, and EndWrite flushes and closes. The file is opened on the first write and
 * overwritten if it already exists.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    internal abstract class PathwayMetrixWriter : IPathwayMetrixWriter
    {
        /// <summary>
        /// The order must match the index constants below and the eight-cell row buffer.
        /// </summary>
        private static readonly string[] Columns = 
        {
            "Pathway",
            "#Total",
            "#Up",
            "Up List",
            "#Down",
            "Down List",
            "Significance",
            "p-value"
        };

        private const int NameColumnIndex = 0;
        private const int TotalSetsCountColumnIndex = 1;
        private const int UpSetsCountColumnIndex = 2;
        private const int UpSetsColumnIndex = 3;
        private const int DownSetsCountColumnIndex = 4;
        private const int DownSetsColumnIndex = 5;
        private const int SignificanceColumnIndex = 6;
        private const int PValueColumnIndex = 7;

        /// <summary>
        /// Reused for every row. StartRow sets each cell to an empty string, and a cell left
        /// unwritten is emitted as that empty string without passing through ValueFormatString.
        /// </summary>
        private readonly string[] _currentRowData = new string[8];
        private string _fileName;
        private TextWriter _textWriter;

        public static IPathwayMetrixWriter CreateWriter(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            // The comparison is exact and case-sensitive, so "data.CSV" gets the TSV writer.
            if (extension == ".csv")
            {
                return new CsvPathwayMetrixWriter {_fileName = fileName};
            }
            
            return new TsvPathwayMetrixWriter { _fileName = fileName };
        }

        protected abstract string ColumnDelimiter { get; }
        protected abstract string ListDelimiter { get; }
        protected abstract string ValueFormatString { get; }

        private TextWriter GetTextWriter()
        {
            // Creates the writer lazily. After EndWrite clears it, a further write reopens the
            // file with FileMode.Create, which truncates the earlier output.
            return _textWriter ?? (_textWriter = CreateTextWriter());
        }

        private TextWriter CreateTextWriter()
        {
            return new StreamWriter(File.Open(_fileName, FileMode.Create));
        }

        public void BeginWrite()
        {
            // Header names go through the same value format as data cells.
            GetTextWriter().WriteLine(string.Join(ColumnDelimiter, Columns.Select(GetFormattedValue)));
        }

        public void EndWrite()
        {
            var textWriter = GetTextWriter();
            textWriter.Flush();
            textWriter.Close();
            textWriter.Dispose();
            // Clearing the field lets Dispose skip a writer that EndWrite has already closed.
            _textWriter = null;
        }

        public void StartRow()
        {
            for (int i = 0; i < _currentRowData.Length; i++)
            {
                _currentRowData[i] = string.Empty;
            }
        }

        public void WriteName(string name)
        {
            _currentRowData[NameColumnIndex] = GetFormattedValue(name);
        }

        public void WriteTotalSets(int totalSetsCount)
        {
            _currentRowData[TotalSetsCountColumnIndex] = GetFormattedValue(totalSetsCount);
        }

        public void WriteUpSetsCount(int upSetsCount)
        {
            _currentRowData[UpSetsCountColumnIndex] = GetFormattedValue(upSetsCount);
        }

        public void WriteUpSets(IEnumerable<string> upSets)
        {
            _currentRowData[UpSetsColumnIndex] = GetFormattedValue(upSets);
        }

        public void WriteDownSetsCount(int downSetsCount)
        {
            _currentRowData[DownSetsCountColumnIndex] = GetFormattedValue(downSetsCount);
        }

        public void WriteDownSets(IEnumerable<string> downSets)
        {
            _currentRowData[DownSetsColumnIndex] = GetFormattedValue(downSets);
        }

        public void WriteSignificance(float significance)
        {
            _currentRowData[SignificanceColumnIndex] = GetFormattedValue(significance);
        }

        public void WritePValue(double pvalue)
        {
            _currentRowData[PValueColumnIndex] = GetFormattedValue(pvalue);
        }

        public void EndRow()
        {
            GetTextWriter().WriteLine(string.Join(ColumnDelimiter, _currentRowData));
        }

        public void Dispose()
        {
            if (_textWriter != null)
            {
                _textWriter.Dispose();
            }
        }

        /// <summary>
        /// The list becomes a single cell: the TSV writer turns ["A","B"] into "A,B".
        /// </summary>
        private string GetFormattedValue(IEnumerable<string> value)
        {
            return GetFormattedValue(string.Join(ListDelimiter, value));
        }

        private string GetFormattedValue(int value)
        {
            return GetFormattedValue(GetStringValue(value));
        }

        private string GetFormattedValue(float value)
        {
            return GetFormattedValue(GetStringValue(value));
        }

        private string GetFormattedValue(double value)
        {
            return GetFormattedValue(GetStringValue(value));
        }

        private string GetFormattedValue(string value)
        {
            // A null value formats as an empty string.
            return string.Format(ValueFormatString, value);
        }

        private string GetStringValue(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private string GetStringValue(float value)
        {
            // Invariant culture keeps '.' as the decimal separator in every locale; "F2" turns
            // 1.234f into "1.23".
            return value.ToString("F2", CultureInfo.InvariantCulture);
        }

        private string GetStringValue(double value)
        {
            // "F6" rounds to six decimals, so 0.0000123 becomes "0.000012".
            return value.ToString("F6", CultureInfo.InvariantCulture);
        }
    }
}
