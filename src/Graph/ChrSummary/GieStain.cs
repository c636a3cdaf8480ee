using System.Windows;
using TACLibrary;
using TACLibrary.Table;
namespace TACViewerLibrary.Graph.ChrSummary
{
    /// <summary>
    /// to describe cytogenic band staining
    /// </summary>
    public enum GieStain {  gneg, gpos50, gpos75, gpos25, gpos100, acen, gvar, stalk, unkwown }
}
