/*
 * Runs the programs as a whole against the database and the local web API: the console entry
 * point, the service loop with its pause event and cancellation, and the service's command-line
 * options run in a separate mono process. WithConfig points the programs' config file at this
 * setup for each run.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Fennotor.WorkPlan.WebSync.Configuration.Extensions;
using WorkPlanWebSyncService;
using Xunit;
using static Fennotor.WorkPlan.WebSync.Tests.StandIns;

namespace Fennotor.WorkPlan.WebSync.Tests
{
    public class ProgramTests
    {
        public ProgramTests()
        {
            Reset();
            // Gives each test one order whose change row is pending.
            Sql("INSERT INTO c..ORDRE VALUES (10, 'Paint', 'Acme')");
        }

        static int RunService(string option)
        {
            // Starts mono directly, with the quoted path of the service assembly followed by the
            // option.
            var start = new ProcessStartInfo("mono", $"\"{typeof(ServiceBootstrapper).Assembly.Location}\" {option}") { UseShellExecute = false };
            using (Process service = Process.Start(start))
            {
                service.WaitForExit();
                return service.ExitCode;
            }
        }

        [Fact]
        public void TheConsoleProgramRunsOneSync()
        {
            // Invokes the console program's entry point with no arguments. The order record on the
            // web shows that one sync ran.
            WithConfig(() => typeof(global::WorkPlanWebSync.ConnectionFactory).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));

            Assert.True(WebStandIn.Records.ContainsKey("orders/10"));
        }

        [Fact]
        public void TheServiceWaitsWhilePausedAndStopsWhenCancelled()
        {
            WithConfig(() =>
            {
                var cancellation = new CancellationTokenSource();
                var isRunning = new ManualResetEvent(false);
                bool stoppedItself = false;
                Task service = new ServiceBootstrapper().Start(cancellation.Token, isRunning, () => stoppedItself = true);
                Thread.Sleep(3000);
                // After three seconds with isRunning unset, the order's change row is still at 0,
                // so nothing syncs while paused.
                Assert.Equal("0", Statuses("c..dbo_ORDRE_Changes"));

                isRunning.Set();
                // Polls up to 100 times at 100 ms, ten seconds in all, for the row to reach status
                // 1.
                for (int i = 0; i < 100 && Statuses("c..dbo_ORDRE_Changes") != "1"; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(WebStandIn.Records.ContainsKey("orders/10"));
                cancellation.Cancel();
                Assert.True(service.Wait(10000));
                // Cancellation must end the task within ten seconds without calling the callback
                // passed to Start.
                Assert.False(stoppedItself);
            });
        }

        [Fact]
        public void EncryptPasswordsStoresThePasswordAsAes256()
        {
            WithConfig(() =>
            {
                Assert.Equal(0, RunService("--encryptpasswords"));
                // Reads the file that WithConfig wrote, where the password was the plain "sync".
                var config = new ServiceConfigurationSource().Load();
                Assert.StartsWith("aes256:", config.Password);
                Assert.Equal("sync", config.GetPassword());
            });
        }

        [Fact]
        public void InstallAndUninstallRunTheInstallers()
        {
            // Both options must exit with 0, run here without WithConfig.
            Assert.Equal(0, RunService("--install"));
            Assert.Equal(0, RunService("--uninstall"));
        }
    }
}
