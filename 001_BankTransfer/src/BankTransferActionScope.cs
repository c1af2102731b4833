/*
 * Marks a Guid-identified action as active on the current thread while a scope object lives, so
 * nested code can ask IsActionActive whether it runs inside that action. Each thread keeps its own
 * count per action: the constructor raises it and disposal lowers it, removing the entry at zero.
 */
using System;
using System.Collections.Generic;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Separacja akcji w danym wątku
    /// </summary>
    internal class BankTransferActionScope : IDisposable
    {
        /// <summary>
        /// A ThreadStatic initializer runs only on the first thread that touches the class, so
        /// other threads start with null; this is why the constructor and IsActionActive create the
        /// dictionary when it is missing.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<Guid, int> activeActions = new Dictionary<Guid, int>();
        private bool disposed = false;
        private Guid actionGuid = Guid.Empty;
        internal BankTransferActionScope(Guid action)
        {
            actionGuid = action;
            if (activeActions == null)
            {
                activeActions = new Dictionary<Guid, int>();
            }
            if (activeActions.ContainsKey(action))
            {
                activeActions[action]++;
                return;
            }

            activeActions.Add(action, 1);
        }

        /// <summary>
        /// Sprawdza czy akcja jest aktywna.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static bool IsActionActive(Guid action)
        { 
            if (activeActions == null)
            {
                activeActions = new Dictionary<Guid, int>();
            }
            return activeActions.ContainsKey(action);
        }

        /// <summary>
        /// Implementacja IDisposable
        /// </summary>
        ~BankTransferActionScope()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag keeps a second Dispose, or the finalizer after Dispose, from lowering the
            // count again.
            if (!disposed)
            {
                if (activeActions != null && activeActions.ContainsKey(actionGuid))
                {
                    // Example: two nested scopes for one Guid give a count of 2, the first Dispose
                    // drops it to 1, and the second removes the entry.
                    if (activeActions[actionGuid] > 1)
                    {
                        activeActions[actionGuid]--;
                    }
                    else
                    {
                        activeActions.Remove(actionGuid);
                    }
                }

                disposed = true;
            }
        }
    }
}
