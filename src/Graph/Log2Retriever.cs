/*
 * Wraps another float retriever and transforms each value it finds: Log2Retriever applies
 * Utils.LinearToLog, and NegativeLog10Retriever applies Utils.ConvertToNegLog10. When the inner
 * retriever finds nothing for a row, false is returned and value is left as the inner call set it.
 */
using TACLibrary;
using TACResources.Helpers;
using TACResources.Table;

namespace TACViewerLibrary.Graph
{
    public class Log2Retriever : IValueRetriever<float>
    {
        private readonly IValueRetriever<float> _retriever;

        public Log2Retriever(IValueRetriever<float> retriever)
        {
            _retriever = retriever;
        }

        public bool TryGetValue(IRow row, out float value)
        {
            if (_retriever.TryGetValue(row, out value))
            {
                value = Utils.LinearToLog(value);
                return true;
            }
            return false;
        }
    }

    public class NegativeLog10Retriever : IValueRetriever<float>
    {
        private readonly IValueRetriever<float> _retriever;

        public NegativeLog10Retriever(IValueRetriever<float> retriever)
        {
            _retriever = retriever;
        }

        public bool TryGetValue(IRow row, out float value)
        {
            if (_retriever.TryGetValue(row, out value))
            {
                value = Utils.ConvertToNegLog10(value);
                return true;
            }
            return false;
        }
    }
}
