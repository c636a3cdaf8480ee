namespace TACLibrary
{
	/// <summary>
	/// Constants of feature annotations. The graph files import it statically and use none of
	/// its members yet, so it is empty.
	/// </summary>
	public static class FeatureAnnotationConst
	{
	}
}
