using System.Windows.Media;

namespace TACViewerLibrary.Graph.PieChart
{
	/// <summary>
	/// One slice of a pie chart: its legend label, its count and its colour.
	/// </summary>
	public class PieSliceVM
	{
		public PieSliceVM(string label, int value, Color color)
		{
			Label = label;
			Value = value;
			Color = color;
		}

		public string Label { get; private set; }
		public int Value { get; private set; }
		public Color Color { get; private set; }
	}
}
