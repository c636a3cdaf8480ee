/*
 * Pairs a ColorBy choice with a condition index; both are set once, in the constructor.
 */
namespace TACViewerLibrary.AltSplice
{
    public class ColorMode
    {
        public ColorBy By {get; private set;}

        public int ConditionIndex {get; private set;}

        public ColorMode(ColorBy by, int conditionIndex)
        {
            By = by;
            ConditionIndex = conditionIndex;
        }
    }
}
