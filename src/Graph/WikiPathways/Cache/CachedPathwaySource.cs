/*
 * Supplies the bytes of one pathway by calling a delegate with the pathway info it was built with,
 * so the loader that provides the delegate decides at call time where the bytes come from.
 */
using System.Threading.Tasks;
using Pathways;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    /// <summary>
    /// Implements IPathwaySource for hard drive cache pathway source
    /// </summary>
    public class CachedPathwaySource : IPathwaySource
    {
        private readonly IPathwayInfo _info;
        private readonly System.Func<IPathwayInfo, Task<byte[]>> _sourceFunc;

        public CachedPathwaySource(IPathwayInfo info, System.Func<IPathwayInfo, Task<byte[]>> sourceFunc)
        {
            _info = info;
            _sourceFunc = sourceFunc;
        }

        public async Task<byte[]> GetPathwayAsync()
        {
            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context.
            return await _sourceFunc.Invoke(_info).ConfigureAwait(false);
        }
    }
}
