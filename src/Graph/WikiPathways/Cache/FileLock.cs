/*
 * Provides a lock for one file path that is shared by all processes on the machine, by opening a
 * named mutex whose name is derived from that path. Callers pair AquireLockOnFile with
 * ReleaseFileLock on the same thread, as FileActionExecutor does.
 */
using System.Threading;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    internal class FileLock
    {
        private readonly Mutex _namedMutex;

        public FileLock( string targetFileName )
        {
            _namedMutex = CreateNamedMutexForFileName( targetFileName );
        }

        private static Mutex CreateNamedMutexForFileName( string targetFileName )
        {
            // The mutex is not initially owned, and every FileLock built for the same path opens
            // the same system mutex.
            return new Mutex(false, ConvertFileNameToSafeMutexName( targetFileName ));
        }

        private static string ConvertFileNameToSafeMutexName( string fileName )
        {
            return RemoveNotAllowedSymbols( fileName );
        }

        /// <summary>
        /// Strips backslashes, dots, spaces and colons, so C:\cache\pathways.cache.idx becomes
        /// Ccachepathwayscacheidx.
        /// </summary>
        private static string RemoveNotAllowedSymbols( string source )
        {
            source = RemoveSlashes( source );
            source = RemoveDots( source );
            source = RemoveSpaces( source );
            return RemoveSemicolons( source );
        }

        private static string RemoveSpaces( string source )
        {
            return source.Replace( " ", "" );
        }

        private static string RemoveSemicolons( string source )
        {
            return source.Replace( ":", "" );
        }

        private static string RemoveDots( string source )
        {
            return source.Replace( ".", "" );
        }

        private static string RemoveSlashes( string source )
        {
            return source.Replace( "\\", "" );
        }

        public void AquireLockOnFile()
        {
            // Blocks with no timeout until the mutex is free.
            _namedMutex.WaitOne();
        }

        public void ReleaseFileLock()
        {
            if (_namedMutex != null)
            {
                ReleaseLock();
            }
        }

        private void ReleaseLock()
        {
            // ReleaseMutex throws if the calling thread does not own the mutex.
            _namedMutex.ReleaseMutex();
        }
    }
}
