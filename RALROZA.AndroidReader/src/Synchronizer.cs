/*
 * Runs work either on a thread-pool thread or on one captured SynchronizationContext. The owning
 * thread id decides whether synchronous work can run inline. Background work may hand a callback
 * back to the context. Send-based calls block the caller until the context has run the action,
 * while PostSync queues it and returns at once.
 */
using System;
using System.Threading;

namespace RALROZA.AndroidReader
{
    public class Synchronizer
    {

        SynchronizationContext Context { get; set; }
        int ThreadId { get; set; }

        public Synchronizer(SynchronizationContext context, int threadId)
        {
            Context = context;
            ThreadId = threadId;
        }

        public void RunAsync(Action asynchronousAction) 
        {
            RunAsync(asynchronousAction, null);
        }

        /// <summary>
        /// The callback runs only after asynchronousAction returns normally, and the pool thread
        /// waits on Send until the context has run it.
        /// </summary>
        public void RunAsync(Action asynchronousAction, Action synchronousCallback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                asynchronousAction();
                if (synchronousCallback != null)
                {
                    CallFromOutsideSyncContext(synchronousCallback, false);
                }
            });
        }

        public void RunSync(Action synchronousAction)
        {
            // On the owning thread the action runs inline, with no trip through the context.
            if (RunningInSyncContext())
            {
                CallFromInsideSyncContext(synchronousAction);
            }
            else
            {
                CallFromOutsideSyncContext(synchronousAction, false);
            }
        }

        public void PostSync(Action synchronousAction)
        {
            CallFromOutsideSyncContext(synchronousAction, true);
        }

        void CallFromInsideSyncContext(Action synchronousAction)
        {
            synchronousAction();
        }

        /// <summary>
        /// With post true the action is queued and this returns at once; with false it uses Send,
        /// which waits until the context has executed it.
        /// </summary>
        void CallFromOutsideSyncContext(Action synchronousAction, bool post)
        {
            var IncomeCallback = new SendOrPostCallback(state =>
            {
                synchronousAction();
            });

            if (post)
            {
                this.Context.Post(IncomeCallback, null);
            }
            else
            {
                this.Context.Send(IncomeCallback, null);
            }
        }

        bool RunningInSyncContext()
        {
            return ThreadId == Environment.CurrentManagedThreadId;
        }
    }
}
