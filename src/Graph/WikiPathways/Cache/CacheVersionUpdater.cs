/*
 * Migrates a cache index in an older format into PathwayInfoCacheItem entries for the current
 * index. The older format is a binary-serialized dictionary of WikiPathwayInfo values stored in a
 * file named pathway.cache. OldCacheExists checks for that file, and RecreateCacheFromOldVersion
 * reads it, deletes it and returns the converted entries. The file paths of those entries are
 * rebuilt from each pathway name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    internal class CacheVersionUpdater
    {
        private const string CacheIndexFileName = "pathway.cache";
        private const string InvalidPathwayFileCharacters = " \\/:*?\"<>|";
        private readonly string _localCachePath;
        private readonly string _cacheIndexFileName;

        public CacheVersionUpdater(string localCachePath)
        {
            _localCachePath = localCachePath;
            _cacheIndexFileName = Path.Combine(_localCachePath, CacheIndexFileName);
        }

        public bool OldCacheExists()
        {
            return File.Exists(_cacheIndexFileName);
        }

        public IEnumerable<PathwayInfoCacheItem> RecreateCacheFromOldVersion()
        {
            Dictionary<string, WikiPathwayInfo> oldCache = DeserializeCache(_cacheIndexFileName);
            // The file is deleted only after deserialization succeeds; if reading throws, the old
            // file stays and the exception reaches the caller. ToList below runs every conversion
            // immediately.
            File.Delete(_cacheIndexFileName);
            return oldCache.Values.Select(CreateNewCacheItem).ToList();
        }

        private static Dictionary<string, WikiPathwayInfo> DeserializeCache(string oldCacheIndexFile)
        {
            Dictionary<string, WikiPathwayInfo> oldCache;
            using (FileStream stream = File.OpenRead(oldCacheIndexFile))
            {
                var bFormatter = new BinaryFormatter();
                oldCache = (Dictionary<string, WikiPathwayInfo>)bFormatter.Deserialize( stream );
            }
            return oldCache;
        }

        private PathwayInfoCacheItem CreateNewCacheItem( WikiPathwayInfo item )
        {
            return new PathwayInfoCacheItem
                   {
                       FilePath = GetOldFileName( item.Name ),
                       Id = item.ID,
                       Name = item.Name,
                       Revision = item.Revision,
                       Url = item.URL,
                       Species = item.Species
                   };
        }

        private string GetOldFileName( string name )
        {
            string fileName = name;
            // Each character listed in InvalidPathwayFileCharacters becomes '_'. For example,
            // "Glycolysis / TCA" becomes "Glycolysis___TCA", and the result is
            // "Glycolysis___TCA.gpml" under the cache folder.
            fileName = InvalidPathwayFileCharacters.Aggregate( fileName, ( current, c ) => current.Replace( c, '_' ) );
            return Path.Combine( _localCachePath, fileName + ".gpml" );
        }
    }
}
