using System;
using System.Collections.Generic;
using TACResources.Table;

namespace TACResources.Graph
{
	/// <summary>
	/// Gives each distinct text value of a column its own point shape, in the order the values
	/// are first met, cycling through the shapes. Rows without a value, or not valid, are round.
	/// </summary>
	public class ShapeManagerVM
	{
		private static readonly GraphShape[] _shapes = (GraphShape[])Enum.GetValues(typeof(GraphShape));
		private readonly IValueRetriever<string> _retriever;
		private readonly Func<RowVM, bool> _isRowValid;
		private readonly Dictionary<string, GraphShape> _shapeByValue = new Dictionary<string, GraphShape>();

		internal ShapeManagerVM(ColumnVM column, Func<RowVM, bool> isRowValid)
		{
			_retriever = column.GetStringValueRetriever();
			_isRowValid = isRowValid;
		}

		public GraphShape GetShape(RowVM row)
		{
			string value;
			if ((_isRowValid != null && !_isRowValid(row)) || !_retriever.TryGetValue(row, out value) || value == null)
				return GraphShape.Round;

			GraphShape shape;
			if (!_shapeByValue.TryGetValue(value, out shape))
			{
				shape = _shapes[_shapeByValue.Count % _shapes.Length];
				_shapeByValue.Add(value, shape);
			}
			return shape;
		}
	}
}
