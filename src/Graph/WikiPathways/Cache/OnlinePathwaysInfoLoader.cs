/*
 * Merges the WikiPathways list of pathways for an organism with the local cache entries and
 * returns one CachedPathwayInfo per distinct Id. Each info prefers online metadata and gets a
 * cache state from comparing both sides. Each info also carries delegates: its source reads from
 * the cache or the web depending on State, UpdateAsync downloads again from the web, and Delete
 * removes the cache entry. A web download is written into the cache and moves the info to New, or
 * to Error when nothing comes back. Every delegate uses the organism cache held in a field that
 * Load sets.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WikiPathways;
using Pathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    /// <summary>
    /// Load pathways online from wikipathways.org and caches them to hard drive
    /// in specified cache folder
    /// </summary>
    public sealed class OnlinePathwaysInfoLoader : IPathwaysInfoLoader
    {
        private readonly PathwaysCacheFactory _cacheFactory;
        private readonly WikiPathwaysClient _wikiPathwaysClient;
        private OrganismPathwaysCache _pathwaysCache;

        public OnlinePathwaysInfoLoader( string localCacheFolder, WikiPathwaysClient wikiPathwaysClient )
        {
            _wikiPathwaysClient = wikiPathwaysClient;
            _cacheFactory = new PathwaysCacheFactory( localCacheFolder );
        }

        public async Task<bool> CanLoadPathwaysForOrganism( string organism )
        {
            return await IsOrganismExists( organism ).ConfigureAwait( false );
        }

        public async Task<IEnumerable<IPathwayInfo>> Load(string organism)
        {
            _pathwaysCache = _cacheFactory.Create( organism );
            _pathwaysCache.Initialize();
            ReadOnlyCollection<PathwayInfoCacheItem> cachedPathways = _pathwaysCache.GetItems();
            PathwayInfo[] onlinePathways = await _wikiPathwaysClient.ListPathwaysAsync(organism).ConfigureAwait(false);
            // The pairs form a lazy query, which CreatePathwayInfos enumerates once with ToList.
            var correlatedInfos = CorrelatePathwayInfos( onlinePathways, cachedPathways );
            return CreatePathwayInfos( correlatedInfos );
        }

        private async Task<bool> IsOrganismExists( string organism )
        {
            string[] organisms = await _wikiPathwaysClient.ListOrganismsAsync().ConfigureAwait(false);
            return organisms.Contains( organism );
        }

        //
        // Correlate online and cached items.
        //
        private static IEnumerable<PathwayInfoPair> CorrelatePathwayInfos( PathwayInfo[] onlinePathways, ReadOnlyCollection<PathwayInfoCacheItem> cachedPathways )
        {
            if ( cachedPathways == null )
            {
                // With no cache list, every pathway is paired with null, so each one ends up
                // NotLoaded.
                return onlinePathways.Select( online => new PathwayInfoPair(online, null ) );
            }

            // For each Id, the matching online and cached entries are looked up. SingleOrDefault
            // yields null for a side that lacks the Id and throws if a side lists the Id twice.
            // For example, online {A, B} and cached {B, C} give (A, null), (B, B) and (null, C).
            var correlatedPairs = SelectPathwayIds(onlinePathways, cachedPathways)
                .Select(id => new {id, online = onlinePathways.SingleOrDefault(i => i.Id == id)})
                .Select(a => new {a.online, cached = cachedPathways.SingleOrDefault(i => i.Id == a.id)})
                .Select(a => new PathwayInfoPair(a.online, a.cached));
            return correlatedPairs;
        }

        private static IEnumerable<string> SelectPathwayIds(IEnumerable<PathwayInfo> onlinePathways, IEnumerable<PathwayInfoCacheItem> cachedPathways)
        {
            IEnumerable<string> onlineIds = onlinePathways.Select( i => i.Id );
            IEnumerable<string> cachedIds = cachedPathways.Select( c => c.Id );
            // Union already drops duplicates; the Ids come out in online order first, followed by
            // the cached-only Ids.
            return onlineIds.Union( cachedIds ).Distinct();
        }

        private IEnumerable<IPathwayInfo> CreatePathwayInfos(IEnumerable<PathwayInfoPair> pathwayInfos)
        {
             return pathwayInfos.Select( CreatePathwayInfoWithOnlineItem ).ToList();
        }
        
        private CachedPathwayInfo CreatePathwayInfoWithOnlineItem(PathwayInfoPair pair)
        {
            var info = new CachedPathwayInfo
                       {
                           Id = GetId(pair),
                           Name = GetName(pair),
                           Revision = GetRevision(pair),
                           Species = GetSpecies(pair), 
                           Url = GetUrl(pair),
                           State = GetState(pair)
                       };

            info.Source = new CachedPathwaySource(info, LoadPathwayAsync);
            info.UpdateAsyncFunc = UpdatePathwayAsync;
            info.DeleteAction = DeleteCachedPathway;
            return info;
        }

        private static string GetUrl(PathwayInfoPair pair)
        {
            // Each getter prefers the online value and reads the cached one only when the online
            // side is missing. CorrelatePathwayInfos never produces a pair with both sides null.
            return pair.Online != null ? pair.Online.Url : pair.Cached.Url;
        }

        private static string GetSpecies(PathwayInfoPair pair)
        {
            return pair.Online != null ? pair.Online.Species : pair.Cached.Species;
        }

        private static int GetRevision(PathwayInfoPair pair)
        {
            // For an Outdated pathway, the info therefore carries the newer online revision, which
            // UpdateAsync later downloads.
            return pair.Online != null ? pair.Online.Revision : pair.Cached.Revision;
        }

        private static string GetName(PathwayInfoPair pair)
        {
            return pair.Online != null ? pair.Online.Name : pair.Cached.Name;
        }

        private static string GetId(PathwayInfoPair pair)
        {
            return pair.Online != null ? pair.Online.Id : pair.Cached.Id;
        }

        private static CacheState GetState(PathwayInfoPair pair)
        {
             // The order matters: a missing online side comes first, then a missing cache side,
             // then the revision check. For example, online revision 105 and cached revision 100
             // give Outdated, while cached 105 and online 100 give Ok.
             if ( pair.Online == null )
             {
                 return CacheState.Deleted;
             }

             if ( pair.Cached == null )
             {
                 return CacheState.NotLoaded;
             }

             if ( pair.Online.Revision > pair.Cached.Revision )
             {
                 return CacheState.Outdated;
             }

             return CacheState.Ok;
        }

        private async Task<byte[]> LoadPathwayAsync( IPathwayInfo info )
        {
            // NotLoaded and any state not listed here, such as Error, go straight to the web;
            // every other listed state tries the cache first.
            switch ( ( (CachedPathwayInfo)info ).State )
            {
                case CacheState.NotLoaded:
                    return await LoadPathwayFromWeb( info ).ConfigureAwait(false);
                case CacheState.Ok:
                case CacheState.New:
                case CacheState.Outdated:
                case CacheState.Deleted:
                    return await LoadPathwayFromCache( info ).ConfigureAwait(false);
                default:
                    return await LoadPathwayFromWeb( info ).ConfigureAwait(false);
            }
        }

        private async Task UpdatePathwayAsync( IPathwayInfo info )
        {
            // The downloaded bytes are discarded; what remains is the cache write and the state
            // change made by LoadPathwayFromWeb.
            await LoadPathwayFromWeb( info );
        }

        private async Task<byte[]> LoadPathwayFromCache( IPathwayInfo info )
        {
            byte[] data = await Task.FromResult( _pathwaysCache.GetCachedContents( info.Id ) );
            // An empty cached result falls back to a web download of the info's revision.
            return data.Length == 0
                       ? await LoadPathwayFromWeb( info )
                       : data;
        }

        private void DeleteCachedPathway(IPathwayInfo info)
        {
            // Removes the cache entry only, and leaves the info's State as it is.
            _pathwaysCache.RemoveItem(info);
        }

        private async Task<byte[]> LoadPathwayFromWeb( IPathwayInfo info )
        {
            // Requests GPML for the info's Id at the info's Revision, which is the online revision
            // whenever the pair had an online side.
            var pathway = await _wikiPathwaysClient.GetPathwayAsAsync(info.Id, info.Revision, PathwayFormat.Gpml).ConfigureAwait(false);
            // An empty download marks the info as Error and is not cached; the caller receives the
            // empty array.
            if ( pathway.Length == 0 )
            {
                ( (CachedPathwayInfo)info ).State = CacheState.Error;
                return pathway;
            }

            // The cache write runs on the thread pool and is awaited before the state turns New.
            await Task.Run( () => _pathwaysCache.AddOrUpdateCacheIitem( info, pathway ) ).ConfigureAwait(false);
            ( (CachedPathwayInfo)info ).State = CacheState.New;
            return pathway;
        }
    }
}
