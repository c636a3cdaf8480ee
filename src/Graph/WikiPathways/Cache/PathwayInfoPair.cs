/*
 * Pairs an online PathwayInfo with its cached entry; both are set once in the constructor and
 * read-only outside the class.
 */
using WikiPathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    class PathwayInfoPair
    {
        public PathwayInfoCacheItem Cached { get; private set; }
        public PathwayInfo Online { get; private set; }

        public PathwayInfoPair(PathwayInfo online, PathwayInfoCacheItem cached)
        {
            Cached = cached;
            Online = online;
        }
    }
}
