/*
 * Base for batch actors that run items on one shared SmartThreadPool and report progress through
 * static events. Subclasses override Prepare, Work and Finish, and call the protected helpers:
 * StartItem and FinishItem per item, FinishAllItems once at the end, or NotPrepared when setup
 * fails. The helpers log any exception and raise an event only when it has subscribers. The pool
 * and events are static, so every handler receives events from all actors.
 */
using System;
using System.ComponentModel;
using Amib.Threading;
using NLog;

namespace BatchPDFCommand.Core
{
    /// <summary>
    /// base class of processing pdf files
    /// </summary>
    public abstract class VirtualActor
    {
        /// <summary>
        /// Allows four threads per logical processor, e.g. 32 on an 8-processor machine; idle
        /// threads end after 60000 ms.
        /// </summary>
        private static readonly int MaxWorkThreads = Environment.ProcessorCount * 4;
        private const int IdleTimeout = 60000;

        /// <summary>
        /// Static, so concurrent batches from different actors compete for the same threads.
        /// </summary>
        protected static readonly SmartThreadPool ThreadPool = new SmartThreadPool(IdleTimeout, MaxWorkThreads);
        protected Logger Logger = LogManager.GetCurrentClassLogger();

        public static event EventHandler<ProcessItemEventArgs> ItemStarted;
        public static event EventHandler<ProcessItemEventArgs> ItemFinished;
        public static event EventHandler<ProcessItemEventArgs> AllItemsFinished;

        protected BackgroundWorker Worker
        {
            // Each read builds a new BackgroundWorker, so handlers attached to one read are not
            // present on the next.
            get { return new BackgroundWorker(); }
        }

        protected void NotPrepared(int itemCount, Exception ex)
        {
            Logger.ErrorException("Error preparing to process", ex);
            if (AllItemsFinished != null)
            {
                // Nothing ran, so every item counts as undone, e.g. itemCount 12 gives 0 done, 0
                // errors, 12 undone.
                var report = new ActionReport
                {
                    ErrorItemsCount = 0,
                    DoneItemsCount = 0,
                    UndoneItemsCount = itemCount
                };

                var args = new ProcessItemEventArgs(report) {Exception = ex};
                AllItemsFinished(this, args);
            }
            
        }
        protected void StartItem(int curItemIndex, string item)
        {
            if (ItemStarted != null)
            {
                ItemStarted(this, new ProcessItemEventArgs(curItemIndex) {Item = item});
            }
        }

        protected void FinishItem(int curItemIndex, ItemStatus curItemStatus, Exception exception, string item)
        {
            if (exception != null)
            {
                var stackTrace = exception.StackTrace;

                // Message and stack trace go into one log entry; ItemFinished is still raised
                // afterwards.
                Logger.Error("Unable to process item: " + item + Environment.NewLine + 
                    "Error: " + exception.Message + Environment.NewLine + "StackTrace: " + stackTrace);
            }
            if (ItemFinished != null)
            {
                ItemFinished(this, new ProcessItemEventArgs(curItemIndex, curItemStatus, exception, item));
            }
        }

        protected void FinishAllItems(ActionReport report, Exception ex)
        {
            if (ex != null)
            {
                Logger.ErrorException("Error finish processing", ex);
            }
            if (AllItemsFinished != null)
            {
                // The exception travels with the report, so handlers can tell a failed finish from
                // a normal one.
                AllItemsFinished(this, new ProcessItemEventArgs(report) { Exception = ex });
            }
        }

        /// <summary>
        /// Enqueue ProcessFile to ThreadPool, called by main thread
        /// </summary>
        protected virtual void Work()
        {
        }

        /// <summary>
        /// create output directory
        /// called before Work, called in main thread
        /// </summary>
        protected virtual void Prepare()
        {

        }
        /// <summary>
        /// Waiting for ThreadPool working done
        /// Submit a job [Raising FinishAllItems event], The job should be enqueued to ThreadPool callback
        /// </summary>
        protected virtual void Finish()
        {

        }
    }
}
