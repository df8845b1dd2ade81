/*
 * Shared setup for all test classes: one connection factory to the test database, one local web
 * API server, and a tracker over them. The static constructor starts the server and initializes
 * the sync tables once, before any member is first used. Test constructors call Reset. Tests then
 * arrange and inspect rows with Sql, Query and Statuses, run a full synchronization with Sync,
 * post as a web user with AddOverHttp, and use WithConfig for programs that read a config file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Dapper;
using Fennotor.Connections.Uni;
using Fennotor.WorkPlan.WebSync.Configuration;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Factories;
using Fennotor.WorkPlan.WebSync.Services;
using Newtonsoft.Json;
using WebApi;

namespace Fennotor.WorkPlan.WebSync.Tests
{
    /// <summary>
    /// The stand-ins the tests run against: the database (started by tests/run.sh) and the web API, started here.
    /// </summary>
    static class StandIns
    {
        public const string ApiUrl = "http://127.0.0.1:5081/";
        public const string ApiKey = "test-key";
        /// <summary>
        /// The same factory is handed to the services under test, so they see the rows the tests
        /// write.
        /// </summary>
        public static readonly IConnectionFactory ErpConnections = new WorkPlanWebSync.ConnectionFactory(new FennotorUniConnectionFactory(
            new UniConnectionInfo("127.0.0.1,3307", 4, 1, 2026, 2) { UserId = "sync", Password = "sync" }));
        /// <summary>
        /// Built with the port in ApiUrl and the key in ApiKey.
        /// </summary>
        public static readonly WebApiServer WebStandIn = new WebApiServer(5081, ApiKey);
        public static readonly SyncTrackerService Tracker = new SyncTrackerService(new WebSyncContextFactory(ErpConnections));
        /// <summary>
        /// These are the tables Reset truncates. They include the change tables and the tracker, so
        /// each test starts with no pending changes and no tracked times.
        /// </summary>
        static readonly string[] Tables =
        {
            "c..c_Name", "c..DEBITOR", "c..tl_Employee", "c..ORDRE", "y..LN_EmployeeDetails", "t..Activities", "t..WorkPlans", "t..Rows",
            "t..Approval", "t..ApprovalRemarks", "t..ApprovalSyncChanges", "t..ChangeSyncTracker", "t..SyncApprovalRemarksLinks",
            "c..dbo_DEBITOR_Changes", "c..dbo_tl_Employee_Changes", "c..dbo_ORDRE_Changes", "t..dbo_Activities_Changes",
            "t..WorkPlan_WorkPlans_Changes", "t..WorkPlan_Rows_Changes"
        };

        static StandIns()
        {
            WebStandIn.Start();
            new WebSyncDataInitializer(ErpConnections).InitializeWebSyncData();
        }

        public static void Reset()
        {
            WebStandIn.Records.Clear();
            WebStandIn.ApprovalChanges.Clear();
            WebStandIn.Remarks.Clear();
            // All truncations go out as one semicolon-separated batch in a single Sql call.
            Sql(string.Join(";", Tables.Select(table => "TRUNCATE TABLE " + table)));
        }

        /// <summary>
        /// Runs SQL through the stand-in connection, so it may name the databases by alias (c..DEBITOR).
        /// </summary>
        public static void Sql(string sql)
        {
            using (var db = ErpConnections.Create())
            {
                db.Open();
                db.Execute(sql);
            }
        }

        public static T Query<T>(string sql)
        {
            using (var db = ErpConnections.Create())
            {
                db.Open();
                // Dapper's QuerySingle throws unless the query returns exactly one row.
                return db.QuerySingle<T>(sql);
            }
        }

        /// <summary>
        /// Each change row's status and status text, in order: "1|-3 reason".
        /// </summary>
        public static string Statuses(string changesTable)
        {
            // CONCAT_WS skips NULL, and NULLIF turns empty text into NULL, so status 1 with no
            // text gives "1", not "1 ". An empty table gives NULL, which comes back as null.
            return Query<string>($"SELECT GROUP_CONCAT(CONCAT_WS(' ', SyncStatus, NULLIF(SyncStatusText, '')) ORDER BY Id SEPARATOR '|') FROM {changesTable}");
        }

        public static void Sync(string apiUrl = ApiUrl, string apiKey = ApiKey, bool cancelled = false)
        {
            // Wait wraps any failure in an AggregateException, which is why tests inspect its
            // InnerException. With cancelled set, the token is already cancelled when the sync
            // starts.
            new SyncManager(ErpConnections, new SyncSettings { ApiUrl = apiUrl, ApiKey = apiKey })
                .Sync(new SyncCancellationToken(new CancellationToken(cancelled)), new SyncStatusTracker()).Wait();
        }

        /// <summary>
        /// Adds an approval change or a remark to the web API as a web user would.
        /// </summary>
        public static void AddOverHttp(string resource, object entry)
        {
            using (var web = new WebClient())
            {
                // The raw key goes in the Authorization header, and UploadString sends the JSON
                // body with POST.
                web.Headers["Authorization"] = ApiKey;
                web.UploadString(ApiUrl + resource, JsonConvert.SerializeObject(entry));
            }
        }

        /// <summary>
        /// Runs the action with the programs' config file pointing at the stand-ins, then puts back what was there.
        /// </summary>
        public static void WithConfig(Action action)
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fennotor", "WorkPlanWebSync", "config.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Null records that no file existed, so the finally block deletes the file rather than
            // rewriting it.
            string before = File.Exists(file) ? File.ReadAllText(file) : null;
            new JsonFileConfigurationSource(file).Save(new Configuration.Configuration
            {
                ApiUrl = ApiUrl, ApiKey = ApiKey, DataSource = "127.0.0.1,3307", UserId = "sync", Password = "sync", ClientNo = 1, ClientYear = 2026
            });
            // The finally block restores the file even when an assertion inside the action fails.
            try
            {
                action();
            }
            finally
            {
                if (before == null)
                {
                    File.Delete(file);
                }
                else
                {
                    File.WriteAllText(file, before);
                }
            }
        }
    }
}
