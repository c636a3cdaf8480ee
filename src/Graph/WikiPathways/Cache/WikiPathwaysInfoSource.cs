/*
 * Lists the pathways for one organism, loading them online when the WikiPathways client reports it
 * is reachable, and from the cache root otherwise. ListPathwaysAsync raises StartInitialize, then
 * EndInitialize with an InitializationEventArgs. That object records offline state, success,
 * whether any pathways came back, and any exception. Failures of any step, including an
 * unsupported organism, are caught and give an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pathways;
using PathwaysViewer;
using WikiPathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    public sealed class WikiPathwaysInfoSource : IPathwayInfoSource
    {
        readonly string _cacheRootPath;
        readonly string _requestedOrganism;
        readonly WikiPathwaysClient _client;
        public string Organism => _requestedOrganism;

        public event EventHandler StartInitialize;
		void OnStartInitialize() { StartInitialize?.Invoke(this, EventArgs.Empty); }
		public event EventHandler<InitializationEventArgs> EndInitialize;
		void OnEndInitialize(InitializationEventArgs result) { EndInitialize?.Invoke(this, result); }

		public WikiPathwaysInfoSource(string cacheRootPath, string organism)
        {
            _cacheRootPath = cacheRootPath;
            _requestedOrganism = organism;
            _client = new WikiPathwaysClient();
        }

        public async Task<IEnumerable<IPathwayInfo>> ListPathwaysAsync()
        {
            OnStartInitialize();
            var result = new InitializationEventArgs();

            try
            {
                var loader = await CreatePathwaysLoader(result);
                // An organism the chosen loader cannot serve becomes OrganismNotFoundException,
                // which the catch below turns into a failed result.
                var wasChecked = await loader.CanLoadPathwaysForOrganism(Organism);
                if (!wasChecked)
                    throw new OrganismNotFoundException();

                var pathways = await loader.Load(Organism);
                // HasPathways is set only on success; on failure it keeps its default of false.
                result.HasPathways = pathways.Any();
                result.IsSuccess = true;
                return pathways;
            }
            catch (Exception e)
            {
                result.IsSuccess = false;
                result.InitializationException = e;
                return Enumerable.Empty<IPathwayInfo>();
            }
            finally
            {
                // Runs on success and failure alike, so every StartInitialize is followed by one
                // EndInitialize.
                OnEndInitialize(result);
            }         
        }

        async Task<IPathwaysInfoLoader> CreatePathwaysLoader(InitializationEventArgs result)
        {
            // IsOffline is recorded here, before loading starts, so it is already set if a later
            // step fails.
            var available = await _client.IsOnline();
            if (available)
            {
                result.IsOffline = false;
                return new OnlinePathwaysInfoLoader(_cacheRootPath, _client);
            }
            else
            {
                result.IsOffline = true;
                return new OffilePathwaysInfoLoader(_cacheRootPath);
            }
        }

        public class OrganismNotFoundException : Exception
        {

        }
    }

    public class InitializationEventArgs: EventArgs
    {
        /// <summary>
        /// Setters are internal, so only code in this assembly fills in the result.
        /// </summary>
        public bool IsOffline { get; internal set; }
        public bool HasPathways { get; internal set; }
        public bool IsSuccess { get; internal set; }
        public Exception InitializationException { get; internal set; }
    }
}
