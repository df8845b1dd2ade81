/*
 * Pulls remarks created on the web side into the local database. Sync reads the last synced time
 * and asks the remarks API for everything since then. For each returned remark it inserts an
 * ApprovalRemarks row and a SyncApprovalRemarksLinks row that pairs the new local id with the
 * remark's external id, both inside one TransactionScope. After each commit the tracker moves to
 * that remark's CreatedDateTime, so the next request starts from there. The first failure stops
 * the run.
 */
using System;
using System.Transactions;
using Fennotor.WorkPlan.Web.Sync.ApiModels;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Exceptions;
using Fennotor.WorkPlan.WebSync.Extensions;
using Fennotor.WorkPlan.WebSync.Factories;
using Fennotor.WorkPlan.WebSync.Services;
using RestSharp;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    [DependsOn(typeof(WorkAssignmentSyncHandler))]
    public class RemarksSyncHandler : ISyncHandler
    {
        /// <summary>
        /// This is the tracker key for this handler. RemarksHandledSyncHandler uses its own key.
        /// </summary>
        private const string SyncTrackerRegister = "Remarks";

        private readonly ICancellationToken cancellationToken;
        private readonly IConnectionFactory connectionFactory;
        private readonly IWebSyncContextFactory webSyncContextFactory;
        private readonly ISyncTrackerService syncTrackerService;
        private readonly IWorkPlanDbContextFactory workPlanDbContextFactory;
        private readonly SyncSettings syncSettings;

        public RemarksSyncHandler(
            ICancellationToken cancellationToken,
            IConnectionFactory connectionFactory,
            IWebSyncContextFactory webSyncContextFactory,
            ISyncTrackerService syncTrackerService,
            IWorkPlanDbContextFactory workPlanDbContextFactory,
            SyncSettings syncSettings)
        {
            this.cancellationToken = cancellationToken;
            this.connectionFactory = connectionFactory;
            this.webSyncContextFactory = webSyncContextFactory;
            this.workPlanDbContextFactory = workPlanDbContextFactory;
            this.syncTrackerService = syncTrackerService;
            this.syncSettings = syncSettings;
        }

        public void Sync(ISyncHandlerStatusReporter statusReporter)
        {
            Console.WriteLine("Remarks Sync!");

            if (this.cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Get last sync revision
            var syncedDateTime = this.syncTrackerService.GetLastSynced(SyncTrackerRegister);
            
            var client = new RestClient(this.syncSettings.ApiUrl + "remarks");
            client.AddDefaultHeader("Authorization", this.syncSettings.ApiKey);
            
            // Fetch changes
            var request = new RestRequest(Method.GET);
            request.RequestFormat = DataFormat.Json;
            // The "o" round-trip format writes the tracker value in ISO 8601 with fractional
            // seconds, so the query keeps the value's full precision.
            request.AddQueryParameter("since", syncedDateTime.ToString("o"));

            // The JSON body is deserialized into a list of RemarkApiModel, which is read from
            // Data.
            var response = client.Execute<System.Collections.Generic.List<RemarkApiModel>>(request);

            // Handle response
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                // An error on the fetch leaves Sync by exception. No status is reported and the
                // tracker is unchanged.
                throw new TransportErrorException("Error retrieving remarks: " + response.ErrorMessage, response.ErrorException);
            }
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception("Error retrieving remarks: " + response.GetStatusText());
            }

            // Process changes
            foreach (var remark in response.Data)
            {
                // The check runs before each remark, so a cancelled run stops between remarks and
                // never inside a transaction.
                if (this.cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    int approvalId;

                    // The remark and its external ID mapping are saved together or not at all
                    using (var scope = new TransactionScope())
                    {
                        // Create new ApprovalRemark
                        using (var workPlanContext = this.workPlanDbContextFactory.CreateUniTDbContext())
                        {
                            // If anything throws before scope.Complete, disposing the scope rolls
                            // back the remark insert along with the link insert, so no remark is
                            // left without a link.
                            var newApprovalRemark = workPlanContext.ApprovalRemarks.Create();

                            // LastEdit records the local insert time in UTC; it is not a value
                            // from the API.
                            newApprovalRemark.LastEdit = DateTime.UtcNow;
                            newApprovalRemark.RowId = remark.RowId;
                            newApprovalRemark.Message = remark.Message;
                            newApprovalRemark.CreatedByEmployeeRef = remark.CreatedByEmployeeRef;
                            // CreatedDateTime is stored as received. It is also the value written
                            // to the tracker after the commit.
                            newApprovalRemark.CreatedDateTime = remark.CreatedDateTime;
                            // ToUniversalTime treats a value of Unspecified kind as local time. A
                            // null value stays null.
                            newApprovalRemark.FromTime = remark.FromTime == null ? (DateTime?)null : remark.FromTime.Value.ToUniversalTime();
                            newApprovalRemark.ToTime = remark.ToTime == null ? (DateTime?)null : remark.ToTime.Value.ToUniversalTime();

                            workPlanContext.ApprovalRemarks.Add(newApprovalRemark);
                            workPlanContext.SaveChanges();

                            // The generated key is only available after SaveChanges, and it
                            // becomes ApprovalRemarkId in the link.
                            approvalId = newApprovalRemark.Id;
                        }

                        // Save external ID mapping
                        using (var context = this.webSyncContextFactory.CreateWebSyncContext())
                        {
                            var link = context.SyncApprovalRemarksLinks.Create();
                            link.ApprovalRemarkId = approvalId;
                            // ExternalId holds the API's id, which RemarksHandledSyncHandler later
                            // uses as its request path.
                            link.ExternalId = remark.Id;

                            context.SyncApprovalRemarksLinks.Add(link);
                            context.SaveChanges();
                        }

                        // Without Complete, leaving the using block rolls both inserts back.
                        scope.Complete();
                    }

                    // Save synctracker dateTime
                    this.syncTrackerService.SetLastSynced(SyncTrackerRegister, remark.CreatedDateTime);

                    // Report status
                    statusReporter.ReportSuccess();
                }
                catch (Exception)
                {
                    // Stop here, so the tracker stays before the failed remark and the next run fetches it again.
                    statusReporter.ReportFailure();
                    return;
                }
            }
        }
    }
}
