/*
 * Declares CacheState, with six possible states, and IPathwaysInfoLoader. The loader's two async
 * methods check whether pathways can be loaded for an organism and load their info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TACViewerLibrary.AllConditions;
using GPML;
using Pathways;
using TACResources.Table;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using TACViewerLibrary.Graph.WikiPathways.Export;
namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    public enum CacheState { Ok, New, NotLoaded, Outdated, Deleted, Error }

    public interface IPathwaysInfoLoader
    {
        Task<bool> CanLoadPathwaysForOrganism(string organism);
        Task<IEnumerable<IPathwayInfo>> Load(string organism);
    }
}
