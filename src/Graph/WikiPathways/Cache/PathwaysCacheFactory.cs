/*
 * Treats each subfolder of the root folder as one organism. GetOrganisms lists the subfolder
 * names, and Create builds an OrganismPathwaysCache over the named subfolder, which still needs
 * Initialize.
 */
using System.IO;
using System.Linq;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    public class PathwaysCacheFactory
    {
        readonly string _rootFolder;

        public PathwaysCacheFactory(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        public string[] GetOrganisms()
        {
            return Directory.GetDirectories(_rootFolder)
                    .Select(Path.GetFileName)
                    .ToArray();
        }

        public OrganismPathwaysCache Create(string organism)
        {
            return new OrganismPathwaysCache(Path.Combine(_rootFolder, organism));
        }
    }
}
