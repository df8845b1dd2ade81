/*
 * Runs whole synchronizations through StandIns.Sync and checks both sides: records and remarks on
 * the local web API, and rows, change statuses and tracked times in the database. Records go out
 * from the change tables, while approval changes and remarks come in from the web. Each test
 * arranges rows with SQL, syncs one or more times and reads the outcome.
 */
using System;
using Fennotor.WorkPlan.WebSync.Exceptions;
using Newtonsoft.Json.Linq;
using Xunit;
using static Fennotor.WorkPlan.WebSync.Tests.StandIns;

namespace Fennotor.WorkPlan.WebSync.Tests
{
    public class SyncJobTests
    {
        public SyncJobTests()
        {
            Reset();
        }

        /// <summary>
        /// Each case gives the web resource, the source table, SQL creating record 10, an update to
        /// it, and the JSON expected after the update.
        /// </summary>
        [Theory]
        [InlineData("customers", "c..DEBITOR", "INSERT INTO c..c_Name VALUES (1, 'Acme'), (2, 'Acme AS'); INSERT INTO c..DEBITOR VALUES (10, 1)",
            "UPDATE c..DEBITOR SET NameID = 2", "{'No': 10, 'Name': 'Acme AS'}")]
        [InlineData("employees", "c..tl_Employee", "INSERT INTO c..c_Name VALUES (1, 'Kari'), (2, 'Kari N'); INSERT INTO c..tl_Employee VALUES (10, 1); INSERT INTO y..LN_EmployeeDetails VALUES (10)",
            "UPDATE c..tl_Employee SET NameID = 2", "{'No': 10, 'Name': 'Kari N'}")]
        [InlineData("houractivities", "t..Activities", "INSERT INTO t..Activities VALUES (10, 'Work', 1)",
            "UPDATE t..Activities SET WorkPlanWeb_IsVisible = 0", "{'No': 10, 'Name': 'Work', 'IsVisible': false}")]
        [InlineData("orders", "c..ORDRE", "INSERT INTO c..ORDRE VALUES (10, 'Paint', 'Acme')",
            "UPDATE c..ORDRE SET Kommentarer = 'Paint walls'", "{'No': 10, 'Description': 'Paint walls', 'CustomerName': 'Acme'}")]
        public void RecordsArePostedAndDeleted(string resource, string table, string insert, string update, string posted)
        {
            Sql(insert);
            Sync();
            Assert.True(WebStandIn.Records.ContainsKey(resource + "/10"));
            Sql(update);
            Sync();
            // Parsing and printing the expected JSON normalizes its single quotes and layout, but
            // property order still counts. The NameID updates show that names are read from
            // c_Name.
            Assert.Equal(JObject.Parse(posted).ToString(), WebStandIn.Records[resource + "/10"].ToString());
            Sql("DELETE FROM " + table);
            Sync();

            Assert.Empty(WebStandIn.Records);
            // The change table name comes from the source table, so "c..tl_Employee" gives
            // "c..dbo_tl_Employee_Changes". The insert, update and delete each leave a row with
            // status 1.
            Assert.Equal("1|1|1", Statuses(table.Replace("..", "..dbo_") + "_Changes"));
        }

        [Fact]
        public void WorkPlansArePostedUnlessTheyReferToUnknownRecords()
        {
            // Plan 1 uses 0 for order and customer and names an existing employee and activity.
            // Plan 2 names none that exist.
            Sql("INSERT INTO c..tl_Employee VALUES (7, 1); INSERT INTO t..Activities VALUES (3, 'Work', 1);" +
                "INSERT INTO t.WorkPlan.WorkPlans (Id, OrderRef, EmployeeRef, HourActivityRef, CustomerRef) VALUES (1, 0, 7, 3, 0), (2, 6, 8, 4, 9)");
            Sync();

            // A reference of 0 is posted as null rather than refused.
            Assert.Equal(JTokenType.Null, WebStandIn.Records["workplans/1"]["OrderRef"].Type);
            Assert.False(WebStandIn.Records.ContainsKey("workplans/2"));
            // The refused plan is marked -3 with every bad reference listed, in the order
            // employee, order, houractivity, customer.
            Assert.Equal("1|-3 Invalid employee: 8, Invalid order: 6, Invalid houractivity: 4, Invalid customer: 9", Statuses("t..WorkPlan_WorkPlans_Changes"));
        }

        [Fact]
        public void WorkAssignmentsWithinTwoMonthsArePostedOrFailWithTheWebsReason()
        {
            // Row 1 belongs to plan 1 and has an approval. Row 2 refers to plan 9, which does not
            // exist. Row 3 is three months old.
            Sql("INSERT INTO t.WorkPlan.WorkPlans (Id) VALUES (1); INSERT INTO t.WorkPlan.Approval (RowId, IsConfirmed, ConfirmedByUserId) VALUES (1, 1, 5);" +
                "INSERT INTO t.WorkPlan.Rows (Id, WorkPlanRef, Date) VALUES (1, 1, NOW()), (2, 9, NOW()), (3, 1, NOW() - INTERVAL 3 MONTH)");
            Sync();

            Assert.Equal("True 5", $"{WebStandIn.Records["workassignments/1"]["IsConfirmed"]} {WebStandIn.Records["workassignments/1"]["ConfirmedByUserId"]}");
            // The web's 400 reply and body become row 2's -1 text. Row 3 stays at 0, neither
            // posted nor marked.
            Assert.Equal("1|-1 400 Bad Request: {\"Message\":\"Unknown work plan: 9\"}|0", Statuses("t..WorkPlan_Rows_Changes"));
        }

        [Fact]
        public void ApprovalChangesFromTheWebAreAppliedOnce()
        {
            Sql("INSERT INTO t.WorkPlan.Approval (RowId, IsApproved) VALUES (1, 0)");
            AddOverHttp("approvalchanges", new { RowId = 1, ColumnName = "IsApproved", NewValue = "1" });
            Sync();
            Assert.True(Query<bool>("SELECT IsApproved FROM t.WorkPlan.Approval"));
            // The ApprovalChanges register takes the ChangedDateTime of the change the web holds.
            Assert.Equal((DateTime)WebStandIn.ApprovalChanges[0]["ChangedDateTime"], Tracker.GetLastSynced("ApprovalChanges"));

            Sql("UPDATE t.WorkPlan.Approval SET IsApproved = 0");
            // Undoing the value locally and syncing again leaves it undone, so the same web change
            // is not applied twice.
            Sync();
            Assert.False(Query<bool>("SELECT IsApproved FROM t.WorkPlan.Approval"));
        }

        [Fact]
        public void WebRemarksBecomeApprovalRemarksLinkedToTheirWebId()
        {
            Sql("INSERT INTO t.WorkPlan.ApprovalRemarks (RowId, CreatedDateTime, LastEdit) VALUES (1, NOW(), NOW())");
            AddOverHttp("remarks", new { RowId = 4, Message = "Too long" });
            AddOverHttp("remarks", new { RowId = 5, Message = "Lunch" });
            Sync();

            // Each entry reads local id, linked web id, row and message. The two web remarks get
            // local ids 2 and 3 after the existing remark 1, and are linked to web ids 1 and 2.
            Assert.Equal("2>1 4 Too long|3>2 5 Lunch", Query<string>("SELECT GROUP_CONCAT(r.Id, '>', l.ApprovalRemarkNextId, ' ', r.RowId, ' ', r.Message ORDER BY r.Id SEPARATOR '|')" +
                " FROM t..ApprovalRemarks AS r JOIN t..SyncApprovalRemarksLinks AS l ON l.ApprovalRemarkId = r.Id"));
            // The Remarks register takes the creation time of the last web remark.
            Assert.Equal((DateTime)WebStandIn.Remarks[1]["CreatedDateTime"], Tracker.GetLastSynced("Remarks"));
        }

        [Fact]
        public void ARemarkWhoseLinkFailsIsNotKeptAndComesBackWithTheRemarksAfterIt()
        {
            // A leftover link holds the local id that the first remark gets.
            Sql("INSERT INTO t..SyncApprovalRemarksLinks VALUES (1, 99)");
            AddOverHttp("remarks", new { RowId = 4, Message = "Too long" });
            AddOverHttp("remarks", new { RowId = 5, Message = "Lunch" });
            Sync();
            // With the first link refused, neither remark is kept, not even the second.
            Assert.Equal(0, Query<int>("SELECT COUNT(*) FROM t..ApprovalRemarks"));

            Sql("DELETE FROM t..SyncApprovalRemarksLinks");
            Sync();
            // Once the leftover link is gone, the next sync fetches both remarks again and stores
            // them in their order.
            Assert.Equal("Too long|Lunch", Query<string>("SELECT GROUP_CONCAT(Message ORDER BY Id SEPARATOR '|') FROM t..ApprovalRemarks"));
        }

        [Fact]
        public void AHandledRemarkIsPostedToItsWebIdAndOneThatFailsIsSentAgain()
        {
            // Remark 1 links to a web remark that is gone, remark 2 has no link, remark 3 comes from the web.
            Sql("INSERT INTO t.WorkPlan.ApprovalRemarks (RowId, CreatedDateTime, LastEdit) VALUES (1, NOW(), NOW()), (1, NOW(), NOW());" +
                "INSERT INTO t..SyncApprovalRemarksLinks VALUES (1, 99)");
            AddOverHttp("remarks", new { RowId = 4, Message = "Too long" });
            Sync();
            Sql("UPDATE t.WorkPlan.ApprovalRemarks SET HandledByUserId = 3, HandledByUserName = 'Ola'");
            Sync();

            // The web's only remark, linked to local remark 3 by the first sync, receives the
            // handler's id and name.
            Assert.Equal("3 Ola", $"{WebStandIn.Remarks[0]["HandledByUserId"]} {WebStandIn.Remarks[0]["HandledByUserName"]}");
            // The RemarksHandled register stays at its default while remarks 1 and 2 fail, which
            // leaves them to be sent again.
            Assert.Equal(new DateTime(1970, 1, 1), Tracker.GetLastSynced("RemarksHandled"));
        }

        [Fact]
        public void AWrongApiKeyFailsTheChangesAndStopsTheHandlersThatFetch()
        {
            Sql("INSERT INTO c..ORDRE VALUES (10, 'Paint', 'Acme'), (11, 'Wash', 'Acme'); DELETE FROM c..ORDRE WHERE Ordrenr = 11");

            var error = Assert.Throws<AggregateException>(() => Sync(apiKey: "wrong"));
            Assert.Contains("401 Unauthorized: {\"Message\":\"Wrong API key.\"}", error.InnerException.Message);
            // The first row's text starts with the exception's type and message. The last row's
            // text holds only the web's status and body.
            Assert.StartsWith("-1 System.Exception: Received 401 Unauthorized", Statuses("c..dbo_ORDRE_Changes"));
            Assert.EndsWith("|-1 401 Unauthorized: {\"Message\":\"Wrong API key.\"}", Statuses("c..dbo_ORDRE_Changes"));
        }

        [Fact]
        public void AnApiThatDoesNotListenIsATransportError()
        {
            var error = Assert.Throws<AggregateException>(() => Sync(apiUrl: "http://127.0.0.1:5089/"));
            // Nothing listens on this port, and the failure surfaces as TransportErrorException
            // rather than as an HTTP status.
            Assert.IsType<TransportErrorException>(error.InnerException);
        }

        [Fact]
        public void ACancelledRunDoesNothing()
        {
            Sql("INSERT INTO c..ORDRE VALUES (10, 'Paint', 'Acme')");
            // The token is cancelled before the sync starts, so nothing is posted and the change
            // row stays at 0.
            Sync(cancelled: true);

            Assert.Empty(WebStandIn.Records);
            Assert.Equal("0", Statuses("c..dbo_ORDRE_Changes"));
        }
    }
}
