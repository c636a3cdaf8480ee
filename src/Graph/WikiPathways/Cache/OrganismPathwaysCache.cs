/*
 * Keeps downloaded pathway files for one organism folder on disk, with a CacheIndex of their
 * details. Initialize must run first. It converts an older cache layout through
 * CacheVersionUpdater into index entries, then reads the saved index if one exists. Adding writes
 * the file before updating the index, and reading a missing file drops its index entry. Adding and
 * removing both build the file path from the pathway's name and id.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Pathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    public class OrganismPathwaysCache
    {
        readonly string _folder;
        readonly CacheVersionUpdater _updater;
        readonly CacheIndex _cacheIndex;

        public OrganismPathwaysCache(string folder)
        {
            this._folder = folder;
            _cacheIndex = new CacheIndex(folder);
            _updater = new CacheVersionUpdater(folder);
        }

        public void Initialize()
        {
            InitializeCacheIndex();
        }

        /// <summary>
        /// Returns the file's bytes. If the indexed file is gone from disk, the entry is deleted
        /// and an empty array, not null, is returned.
        /// </summary>
        public byte[] GetCachedContents(string id)
        {
            var cachedItem = _cacheIndex.GetItem(id);
            if (File.Exists(cachedItem.FilePath))
                return File.ReadAllBytes(cachedItem.FilePath);

            _cacheIndex.Delete(cachedItem);
            return new byte[0];
        }

        public void AddOrUpdateCacheIitem(IPathwayInfo info, byte[] data)
        {
            // The file is written before the index entry is added or updated, so a failed write
            // leaves the index unchanged.
            var fileName = GetFileName(info);
            EnsureDirectory(fileName);
            SavePathwayToFile(data, fileName);
            UpdateCacheIndex(info, fileName);
        }

        static void SavePathwayToFile(byte[] data, string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }

        static void EnsureDirectory(string fName)
        {
            var dirName = Path.GetDirectoryName(fName);
            if (Directory.Exists(dirName))
                return;
            Directory.CreateDirectory(dirName);
        }

        public ReadOnlyCollection<PathwayInfoCacheItem> GetItems()
        {
            return _cacheIndex.Items;
        }

        void InitializeCacheIndex()
        {
            // Migration runs before the index is read, and its entries are added even when no
            // index file exists yet.
            UpdateOldCacheIfExists();
            if (!_cacheIndex.IndexExists)
                return;

            _cacheIndex.Read();
        }

        void UpdateOldCacheIfExists()
        {
            if (!_updater.OldCacheExists())
                return;

            var recreatedCache = _updater.RecreateCacheFromOldVersion();
            _cacheIndex.Add(recreatedCache);
        }

        void UpdateCacheIndex(IPathwayInfo info, string fileName)
        {
            _cacheIndex.AddOrUpdate(CreateCacheItem(info, fileName));
        }

        static PathwayInfoCacheItem CreateCacheItem(IPathwayInfo info, string fileName)
        {
            return new PathwayInfoCacheItem
            {
                FilePath = fileName,
                Id = info.Id,
                Name = info.Name,
                Revision = info.Revision,
                Species = info.Species,
                Url = info.Url
            };
        }

        /// <summary>
        /// Example: name "A/B" and id "WP1" give "A_B_WP1.gpml" in the organism folder, because '/'
        /// is an invalid file-name character.
        /// </summary>
        string GetFileName(IPathwayInfo info)
        {
            var sFile = GetSafeFileName(info.Name + "_" + info.Id);
            sFile = Path.Combine(_folder, sFile);
            // The extension is appended, so a name containing a dot keeps its full text here.
            sFile = sFile + ".gpml";
            return sFile;
        }

        static string GetSafeFileName(string name)
        {
            // Each invalid file-name character in turn has all its occurrences replaced by '_'.
            return Path.GetInvalidFileNameChars()
                .Aggregate(name, ReplaceInvalidChar);
        }

        static string ReplaceInvalidChar(string target, char ch)
        {
            return target.Replace(ch, '_');
        }

        /// <summary>
        /// The index entry is matched by id; the file name is rebuilt from the info as when the item
        /// was added.
        /// </summary>
        public void RemoveItem(IPathwayInfo info)
        {
            var fileName = GetFileName(info);
            _cacheIndex.Delete(CreateCacheItem(info, fileName));
            File.Delete(fileName);
        }
    }
}
