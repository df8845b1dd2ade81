/*
 * Tracks which handlers are running, keyed by name, along with the success and failure counts each
 * one reports. StartHandler adds an entry and returns a tracker whose Dispose removes it, so the
 * runner's using block bounds each handler's presence.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Fennotor.WorkPlan.WebSync
{
    public class SyncStatusTracker : ISyncStatusTracker
    {
        private readonly ConcurrentDictionary<string, SyncHandlerStatusTracker> handlerTrackers =
            new ConcurrentDictionary<string, SyncHandlerStatusTracker>();

        public ISyncHandlerStatusReporter StartHandler(string name)
        {
            var handlerTracker = new SyncHandlerStatusTracker(() =>
            {
                handlerTrackers.TryRemove(name, out _);
            });
            // A second start under the same name replaces the first entry, and either tracker's
            // Dispose then removes that name.
            handlerTrackers[name] = handlerTracker;
            return handlerTracker;
        }

        /// <summary>
        /// A snapshot of the names whose trackers have not yet been disposed.
        /// </summary>
        public string[] GetActiveHandlerNames()
        {
            return handlerTrackers.Keys.ToArray();
        }

        public class SyncHandlerStatusTracker : ISyncHandlerStatusReporter, IDisposable
        {
            /// <summary>
            /// These counts are changed only through the explicit ISyncHandlerStatusReporter
            /// methods, so a caller must hold the interface type to report.
            /// </summary>
            private int itemsSucceeded = 0;
            private int itemsFailed = 0;
            private readonly Action disposeAction;

            public SyncHandlerStatusTracker(Action disposeAction)
            {
                this.disposeAction = disposeAction;
            }

            public void Dispose()
            {
                disposeAction();
            }

            void ISyncHandlerStatusReporter.ReportSuccess()
            {
                itemsSucceeded++;
            }

            void ISyncHandlerStatusReporter.ReportFailure()
            {
                itemsFailed++;
            }
        }
    }
}
