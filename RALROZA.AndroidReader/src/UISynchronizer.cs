/*
 * Holds one process-wide Synchronizer bound to the UI thread and forwards every call to it.
 * Initialize must run on the UI thread before any other member; until then the field is null and
 * each forwarder fails.
 */
using System;
using System.Threading;

namespace RALROZA.AndroidReader
{
    public static class UISynchronizer
    {
        static Synchronizer synchronizer;

        public static void Initialize()
        {
            if (SynchronizationContext.Current != null)
            {
                // Records the current thread's id as the UI thread, so later RunSync calls from
                // this thread run inline; calling again replaces the earlier instance.
                synchronizer = new Synchronizer(SynchronizationContext.Current, Environment.CurrentManagedThreadId);
            }
            else
            {
                throw new Exception("UISynchronizer must be initialized from UI thread.");
            }
        }

        public static void RunAsync(Action asynchronousAction)
        {
            synchronizer.RunAsync(asynchronousAction);
        }

        public static void RunAsync(Action asynchronousAction, Action synchronousCallback)
        {
            synchronizer.RunAsync(asynchronousAction, synchronousCallback);
        }

        public static void RunSync(Action synchronousAction)
        {
            synchronizer.RunSync(synchronousAction);
        }

        public static void PostSync(Action synchronousPostAction)
        {
            synchronizer.PostSync(synchronousPostAction);
        }
    }
}
