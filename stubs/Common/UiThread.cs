// Stand-in for the ERP host: the synchronization context of the ERP's UI thread (a WPF dispatcher context), which
// FBankFormatPlugin's continuations are scheduled on while it pushes a dispatcher frame. Mono's WindowsBase has no
// DispatcherSynchronizationContext, so this one posts onto the thread's Dispatcher itself.
using System;
using System.Threading;
using System.Windows.Threading;

namespace Symfonia.Common.Defs
{
    public partial class UiSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>Makes the calling thread a UI thread (once).</summary>
        public static void Install()
        {
            if (!(Current is UiSynchronizationContext)) SetSynchronizationContext(new UiSynchronizationContext());
        }

        /// <summary>
        /// Send is not overridden, so the base SynchronizationContext.Send runs the callback at
        /// once on the calling thread, unlike WPF's DispatcherSynchronizationContext, whose Send
        /// runs it on the dispatcher's thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal, () => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
