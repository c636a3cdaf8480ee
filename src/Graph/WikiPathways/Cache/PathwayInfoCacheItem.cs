/*
 * Serializable record of one cached pathway: the fields copied from an IPathwayInfo, plus
 * FilePath, where its saved file lies.
 */
using System;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    [Serializable()]
    public class PathwayInfoCacheItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Species { get; set; }
        public int Revision { get; set; }
        public string FilePath { get; set; }

        public PathwayInfoCacheItem()
        {
        }
    }
}
