/*
 * Keeps an in-memory list of cached pathway entries, keyed by Id, and mirrors it to a binary index
 * file in the cache folder. Every mutating call edits the list under a lock on the list and then
 * rewrites the whole file through FileActionExecutor, which holds the cross-process FileLock for
 * the index path while writing. Read replaces the list from the file under the same file lock and
 * falls back to an empty list when reading fails. The constructor only records whether the file
 * exists; nothing is loaded until Read is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    internal class CacheIndex
    {
        private const string CacheIndexFileName = "pathways.cache.idx";

        private readonly string _indexFilePath;
        private readonly FileLock _indexFileLock;

        private List<PathwayInfoCacheItem> _cacheItems = new List<PathwayInfoCacheItem>();

        /// <summary>
        /// AsReadOnly wraps the current list rather than copying it, so later adds and deletes show
        /// through a collection obtained earlier, until Read swaps in a new list.
        /// </summary>
        public ReadOnlyCollection<PathwayInfoCacheItem> Items => GetCacheItemsAsReadOnlyCollection();

        private ReadOnlyCollection<PathwayInfoCacheItem> GetCacheItemsAsReadOnlyCollection()
        {
            lock (_cacheItems)
            {
                return _cacheItems?.AsReadOnly();
            }
        }

        public bool IndexExists { get; private set; }

        public CacheIndex( string localCachePath )
        {
            _indexFilePath = GetCacheIndexFileName( localCachePath );
            _indexFileLock = new FileLock( _indexFilePath );
            // Captured once here; later saves or deletions of the file do not update it.
            IndexExists = File.Exists( _indexFilePath );
        }

        private static string GetCacheIndexFileName( string localCachePath )
        {
            return Path.Combine( localCachePath, CacheIndexFileName );
        }

        public PathwayInfoCacheItem GetItem( string id )
        {
            lock (_cacheItems)
            {
                // Single throws when no entry has the Id, and also when two do; entries added
                // through AddOrUpdateInt keep Ids unique.
                return _cacheItems.Single( i => i.Id == id );
            }
        }

        public void Add( IEnumerable<PathwayInfoCacheItem> items )
        {
            lock (_cacheItems)
            {
                foreach (PathwayInfoCacheItem item in items)
                {
                    AddOrUpdateInt( item );
                }
                // The file is written once per batch, after all items are merged, instead of once
                // per item.
                SaveChanges();
            }
        }

        public void Delete( PathwayInfoCacheItem item )
        {
            lock (_cacheItems)
            {
                // Matches by Id only, so an entry with the same Id is removed even if it is a
                // different instance; when nothing matches, the file is still rewritten.
                _cacheItems.RemoveAll( i => i.Id == item.Id );
                SaveChanges();
            }
        }

        private void SaveChanges()
        {
            // A new executor is created for each save because an executor's success flag is never
            // reset, so a reused one would run nothing.
            var fileActionExecutor = new FileActionExecutor( _indexFileLock );
            fileActionExecutor.ExecuteExclusively( WriteCacheIndexToFile );
        }

        private void WriteCacheIndexToFile()
        {
            using (FileStream stream = OpenIndexFileForWriting())
            {
                WriteCacheItems( stream );
            }
        }

        private FileStream OpenIndexFileForWriting()
        {
            return File.OpenWrite( _indexFilePath );
        }

        private void WriteCacheItems( Stream stream )
        {
            var bFormatter = new BinaryFormatter();
            // Serializes the whole list, so each save writes the full index rather than only the
            // changes.
            bFormatter.Serialize( stream, _cacheItems );
        }

        public void Read()
        {
            try
            {
                var fileActionExecutor = new FileActionExecutor( _indexFileLock );
                // The executor tries up to three times. A missing or unreadable file makes every
                // attempt throw, the executor then throws FileActionExecutionException, and the
                // catch below turns that into an empty index.
                fileActionExecutor.ExecuteExclusively( ReadCacheIndex );
            }
            catch
            {
                lock (_cacheItems)
                {
                    _cacheItems.Clear();
                }
            }
        }

        private void ReadCacheIndex()
        {
            using (FileStream stream = OpenIndexFileForNonSharedReading())
            {
                ReadCacheItems( stream );
            }
        }

        private FileStream OpenIndexFileForNonSharedReading()
        {
            // FileShare.None keeps other handles off the file while it is read, in addition to the
            // named-mutex lock.
            return File.Open( _indexFilePath, FileMode.Open, FileAccess.Read, FileShare.None );
        }

        private void ReadCacheItems( Stream stream )
        {
            lock (_cacheItems)
            {
                // Replaces the list object itself, so collections returned earlier by Items still
                // wrap the old list.
                _cacheItems = DeserializeCacheItems( stream );
            }
        }

        private static List<PathwayInfoCacheItem> DeserializeCacheItems( Stream stream )
        {
            var bFormatter = new BinaryFormatter();
            return (List<PathwayInfoCacheItem>)bFormatter.Deserialize( stream );
        }

        public void AddOrUpdate( PathwayInfoCacheItem item )
        {
            lock (_cacheItems)
            {
                AddOrUpdateInt( item );
                SaveChanges();
            }
        }

        private void AddOrUpdateInt( PathwayInfoCacheItem item )
        {
            // An entry with the same Id is updated in place instead of being added again, which
            // keeps Ids unique.
            if (_cacheItems.Any( i => i.Id == item.Id ))
            {
                UpdateExistingItem( item );
                return;
            }

            _cacheItems.Add( item );
        }

        private void UpdateExistingItem( PathwayInfoCacheItem newItem )
        {
            // Only FilePath and Revision are copied. The old entry keeps its Name, Url and
            // Species, and the same object stays in the list.
            PathwayInfoCacheItem oldItem = _cacheItems.Single( i => i.Id == newItem.Id );
            oldItem.FilePath = newItem.FilePath;
            oldItem.Revision = newItem.Revision;
        }
    }
}
