/*
 * Holds the metadata and cache state of one pathway and hands updating, deleting and content
 * retrieval to delegates and a source supplied by the loader that creates it. Setting State to a
 * different value raises StateChanged, so observers can follow transitions such as NotLoaded to
 * New.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Pathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    /// <summary>
    /// Implements IPathwayInfo for hard drive cache folder
    /// </summary>
    public sealed class CachedPathwayInfo : IPathwayInfo
    {
        private CacheState _state;
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url {get; set; }
        public string Species { get; set; }
        public int Revision { get; set; }
        public Dictionary<string, object> Attributes { get; }
        public IPathwaySource Source { get; set; }
        public System.Func<IPathwayInfo, Task> UpdateAsyncFunc { get; set; }
        public System.Action<IPathwayInfo> DeleteAction { get; set; }
        public event System.EventHandler StateChanged;

        public CacheState State
        {
            get { return _state; }
            set
            {
                // Assigning the value State already holds raises no event.
                if (Equals(_state, value))
                    return;
                _state = value;
                OnStateChanged();
            }
        }
        private void OnStateChanged()
        {
            StateChanged?.Invoke(this, System.EventArgs.Empty);
        }
        public CachedPathwayInfo()
        {
            Attributes = new Dictionary<string, object>();
        }

        public async Task UpdateAsync()
        {
            // With no delegate assigned, the returned task completes without doing any work;
            // Delete below likewise does nothing when DeleteAction is null.
            if (UpdateAsyncFunc != null)
                await UpdateAsyncFunc.Invoke(this);
        }

        public void Delete()
        {
            DeleteAction?.Invoke(this);
        }
    }
}
