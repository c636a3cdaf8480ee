/*
 * Checks that a graph range setting written as text reads back equal under a culture that uses a
 * comma decimal separator, and that null or unreadable text makes both Parse overloads fail or
 * return the given fallback.
 */
using System.Globalization;
using System.Threading;
using TACResources.Graph;
using Xunit;

namespace TACViewer.Tests
{
	public class GraphTests
	{
		[Fact]
		public void RangeSettingRoundTripsInAnyCulture()
		{
			// Saved so that the finally block puts it back for later tests on this thread, even if
			// an assertion throws.
			var culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// A comma decimal separator must not break the "min,max" setting text.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				var range = new GraphRange(-1.25, 1e-7);
				Assert.Equal(range, GraphRange.Parse(range.ToString(), GraphRange.Default));
				Assert.True(GraphRange.Parse(range.ToString(), out GraphRange parsed) && parsed == range);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Theory]
		[InlineData(null)]
		[InlineData("1,x")]
		public void UnreadableRangeSettingFallsBack(string text)
		{
			var fallback = new GraphRange(3, 4);
			Assert.False(GraphRange.Parse(text, out _));
			Assert.Equal(fallback, GraphRange.Parse(text, fallback));
		}
	}
}
