using System;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Pominięcie walidacji daty realizacji przelewu w danym wątku, dopóki zakres nie zostanie zamknięty.
    /// </summary>
    public class SkipRealizationValidationDateScope : IDisposable
    {
        /// <summary>
        /// Each thread has its own counter, so a scope affects only the thread that opened it.
        /// Dispose must run on that same thread, or the wrong counter is decremented.
        /// </summary>
        [ThreadStatic]
        private static int activeScopes;
        private bool disposed = false;

        public SkipRealizationValidationDateScope()
        {
            // Nested scopes are counted: two open scopes give 2, and skipping lasts until both are
            // disposed.
            activeScopes++;
        }

        /// <summary>
        /// Czy w bieżącym wątku pomijana jest walidacja daty realizacji.
        /// </summary>
        public static bool SkipRealizationValidationDate
        {
            get { return activeScopes > 0; }
        }

        public void Dispose()
        {
            // This guard stops a second Dispose from decrementing again and ending an outer scope
            // early.
            if (!disposed)
            {
                activeScopes--;
                disposed = true;
            }
        }
    }
}
