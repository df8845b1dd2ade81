/*
 * Runs the web sync as a pausable Windows service: OnStart hands a cancellation token, a pause
 * gate and a stop callback to the bootstrapper and keeps the task it returns. Pause and continue
 * only close and open the gate, while stop cancels the token, opens the gate and waits for the
 * task to end.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace WorkPlanWebSyncService
{
    public partial class WorkPlanWebSyncService : ServiceBase
    {
        public const string DefaultServiceName = "WorkPlanWebSyncService";
        public const string DefaultDisplayName = "Fennotor Timeplanlegger Websynkronisering";

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starts signalled, so the work may run at once; Reset closes it on pause and Set reopens
        /// it.
        /// </summary>
        private readonly ManualResetEvent isRunningEvent = new ManualResetEvent(true);

        private Task serviceTask = null;

        public WorkPlanWebSyncService()
        {
            InitializeComponent();
            this.ServiceName = DefaultServiceName;
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;
        }

        protected override void OnStart(string[] args)
        {
            var cancellationToken = cancellationTokenSource.Token;
            var bootstrapper = new ServiceBootstrapper();
            // The callback lets the sync work stop the service itself.
            this.serviceTask = bootstrapper.Start(cancellationToken, isRunningEvent, () => Stop());
        }


        protected override void OnStop()
        {
            try
            {
                this.cancellationTokenSource.Cancel();
                // Reopening the gate before waiting keeps a worker blocked on it while paused from
                // stalling shutdown.
                this.isRunningEvent.Set();

                // Any fault from the task is rethrown here as an AggregateException and logged
                // below.
                serviceTask.Wait();
            }
            catch (Exception exp)
            {
                EventLog.WriteEntry($"An error occurred while shutting down the service: {exp.ToString()}", EventLogEntryType.Error);
            }
        }

        protected override void OnPause()
        {
            this.isRunningEvent.Reset();
        }

        protected override void OnContinue()
        {
            this.isRunningEvent.Set();
        }
    }
}
