namespace TACResources.Graph
{
	/// <summary>
	/// Shape of a data point in a graph.
	/// </summary>
	public enum GraphShape
	{
		Round,
		Rectangle,
		Bar
	}
}
