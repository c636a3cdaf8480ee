/*
 * Declares an internal class with no members.
 */
namespace TACViewerLibrary.TextFileResult
{
	internal class TextFileClusteringPlotVM
	{
	}
}
