/*
 * Builds pathway infos for one organism from the local cache folder alone. Load creates and
 * initializes the organism's cache, turns every cached entry into a CachedPathwayInfo marked Ok,
 * and gives each one a source that reads its bytes back from the cache by Id. No update or delete
 * delegates are set, so UpdateAsync and Delete do nothing on these infos.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Pathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    /// <summary>
    /// Load pathways from hard drive cache folder
    /// </summary>
    public sealed class OffilePathwaysInfoLoader : IPathwaysInfoLoader
    {
        private readonly PathwaysCacheFactory _cacheFactory;
        private OrganismPathwaysCache _cache;

        public OffilePathwaysInfoLoader( string cacheRootPath )
        {
            _cacheFactory = new PathwaysCacheFactory( cacheRootPath );
        }

        public async Task<bool> CanLoadPathwaysForOrganism( string organism )
        {
            // Answers from the organisms the cache factory reports; the work runs synchronously
            // and the returned task is already complete.
            return await Task.FromResult( _cacheFactory.GetOrganisms().Contains( organism ) ).ConfigureAwait( false );
        }

        public Task<IEnumerable<IPathwayInfo>> Load( string organism )
        {
            // Each Load replaces _cache, and sources created by earlier calls read through this
            // field, so after another Load they read from the newer cache.
            _cache = _cacheFactory.Create( organism );
            _cache.Initialize();
            ReadOnlyCollection<PathwayInfoCacheItem> pathways = _cache.GetItems();
            return CreatePathwayInfos( pathways );
        }

        private async Task<IEnumerable<IPathwayInfo>> CreatePathwayInfos( ReadOnlyCollection<PathwayInfoCacheItem> pathways )
        {
            return await Task.FromResult( pathways.Select( CreatePathwayInfoWithOnlineItem ).ToArray() ).ConfigureAwait( false );
        }

        private IPathwayInfo CreatePathwayInfoWithOnlineItem( PathwayInfoCacheItem item )
        {
            var info = new CachedPathwayInfo
                       {
                           Id = item.Id,
                           Name = item.Name,
                           Revision = item.Revision,
                           Species = item.Species,
                           Url = item.Url,
                           State = CacheState.Ok,
                       };

            info.Source = new CachedPathwaySource( info, LoadPathwayFromCache );
            return info;
        }

        private async Task<byte[]> LoadPathwayFromCache( IPathwayInfo info )
        {
            // Because of Task.FromResult, the cache read happens synchronously on the calling
            // thread.
            return await Task.FromResult( _cache.GetCachedContents( info.Id ) ).ConfigureAwait( false );
        }
    }
}
