/*
 * Runs an action while holding a FileLock and retries when locking or the action throws. Each
 * attempt acquires the lock, runs the action and releases the lock in a finally block; the action
 * counts as done once it returns. Failures are swallowed until the attempt count reaches the
 * limit, and then a FileActionExecutionException replaces the last error.
 */
using System;

namespace TACViewerLibrary.Graph.WikiPathways.Cache
{
    internal class FileActionExecutor
    {
        private readonly int _retriesCount;
        private int _currentAttemptNum;
        private bool _isExecuted;
        private readonly FileLock _fileLock;

        public FileActionExecutor( FileLock fileLock, int retriesCount = 3)
        {
            _fileLock = fileLock;
            _retriesCount = retriesCount;
        }

        public void ExecuteExclusively( Action action )
        {
            // Only the attempt counter is reset here. _isExecuted stays true after a success, so a
            // second call on the same instance runs nothing.
            _currentAttemptNum = 0;
            TryExecuteFunctionRetriesTimes( action );
        }

        private void TryExecuteFunctionRetriesTimes( Action action )
        {
            while ( IsNotComplete() )
            {
                TryLockFileAndExecuteFunction( action );
            }
        }

        private bool IsNotComplete()
        {
            return IsNotLastAttempt() && !_isExecuted;
        }

        private bool IsNotLastAttempt()
        {
            return _currentAttemptNum < _retriesCount;
        }

        private void TryLockFileAndExecuteFunction( Action action )
        {
            try
            {
                LockFileAndExecuteFunction( action );
            }
            catch
            {
                // With the default of 3, attempts 1 and 2 fail silently and the loop tries again,
                // while a failure on attempt 3 throws. The original exception is not kept.
                if ( IsLastAttempt() )
                {
                    throw new FileActionExecutionException("Failed to execute action. Maximum attempts exceeded.");
                }
            }
        }

        private void LockFileAndExecuteFunction( Action action )
        {
            // The counter goes up before locking, so a failure to acquire the lock also uses up an
            // attempt.
            _currentAttemptNum++;
            _fileLock.AquireLockOnFile();
            try
            {
                ExecuteAction( action );
            }
            finally
            {
                _fileLock.ReleaseFileLock();
            }
        }

        private void ExecuteAction( Action action )
        {
            action();
            _isExecuted = true;
        }

        private bool IsLastAttempt()
        {
            return _currentAttemptNum >= _retriesCount;
        }
    }

    class FileActionExecutionException : Exception
    {
        public FileActionExecutionException(string message)
            :base(message)
        {
            
        }
    }
}
