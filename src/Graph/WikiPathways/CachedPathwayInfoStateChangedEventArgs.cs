using System;
using TACViewerLibrary.Graph.WikiPathways.Cache;


namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// Provides data for cached pathway information state changes.
	/// </summary>
	public class CachedPathwayInfoStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Cached pathway information
		/// </summary>
		public CachedPathwayInfo CachedPathwayInfo { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cachedPathwayInfo"></param>
		public CachedPathwayInfoStateChangedEventArgs(CachedPathwayInfo cachedPathwayInfo)
		{
			// Stored as given and not checked for null.
			CachedPathwayInfo = cachedPathwayInfo;
		}
	}
}
