/*
 * Pulls approval changes from the web API and applies each one to the local Approval table. The
 * starting point is the last-synced time stored under the "ApprovalChanges" register, which is
 * sent as an ISO 8601 "since" query. That time moves forward after each applied change, so a
 * cancelled or failed run resumes after the last change written. The DependsOn attribute makes the
 * runner start this handler only after WorkAssignmentSyncHandler's task has finished.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net;
using Dapper;
using Fennotor.WorkPlan.Web.Sync.ApiModels;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Exceptions;
using Fennotor.WorkPlan.WebSync.Extensions;
using Fennotor.WorkPlan.WebSync.Services;
using RestSharp;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    [DependsOn(typeof(WorkAssignmentSyncHandler))]
    public class ApprovalChangesSyncHandler : ISyncHandler
    {
        const string SyncTrackerRegister = "ApprovalChanges";
        readonly IConnectionFactory connectionFactory;
        readonly ICancellationToken cancellationToken;
        readonly SyncSettings syncSettings;
        readonly ISyncTrackerService syncTrackerService;

        public ApprovalChangesSyncHandler(IConnectionFactory connectionFactory, ISyncTrackerService syncTrackerService, ICancellationToken cancellationToken, SyncSettings syncSettings)
        {
            this.connectionFactory = connectionFactory;
            this.syncTrackerService = syncTrackerService;
            this.cancellationToken = cancellationToken;
            this.syncSettings = syncSettings;
        }

        public void Sync(ISyncHandlerStatusReporter statusReporter)
        {
            Console.WriteLine("ApprovalChanges Sync!");
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A register with no stored row yields the Unix epoch, so a first run asks for every
            // change since 1970.
            DateTime lastSyncedTime = syncTrackerService.GetLastSynced(SyncTrackerRegister);
            var client = new RestClient(syncSettings.ApiUrl + "approvalchanges");
            client.AddDefaultHeader("Authorization", syncSettings.ApiKey);
            var request = new RestRequest(Method.GET);
            request.RequestFormat = DataFormat.Json;
            request.AddQueryParameter("since", lastSyncedTime.ToString("o"));
            IRestResponse<List<ApprovalChangeApiModel>> changesResponse = client.Execute<List<ApprovalChangeApiModel>>(request);
            // A transport failure throws TransportErrorException, and any non-200 answer throws a
            // plain Exception. In either case nothing is applied and the tracked time stays where
            // it was.
            if (changesResponse.ResponseStatus == ResponseStatus.Error)
            {
                throw new TransportErrorException("Error retrieving approval changes: " + changesResponse.ErrorMessage,
                    changesResponse.ErrorException);
            }
            if (changesResponse.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Error retrieving approval changes: " + changesResponse.GetStatusText());
            }

            // Cancellation is checked before each change, so a stop leaves the earlier changes
            // applied and recorded.
            foreach (var changedApproval in changesResponse.Data)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                using (DbConnection db = connectionFactory.Create())
                {
                    db.Open();
                    // Each change names one column, which is bracket-quoted with any ] doubled;
                    // the new value and the row key are passed as parameters. A new connection is
                    // opened for each change.
                    db.Execute($@"UPDATE t.[WorkPlan].[Approval] SET [{changedApproval.ColumnName?.Replace("]", "]]")}] = @NewValue WHERE [RowId] = @RowId;",
                        new { RowId = changedApproval.RowId, NewValue = changedApproval.NewValue });
                }

                // The tracker takes this change's own ChangedDateTime, so the next run's since
                // value starts from the last change applied, in the order the API returned them.
                syncTrackerService.SetLastSynced(SyncTrackerRegister, changedApproval.ChangedDateTime);
                statusReporter.ReportSuccess();
            }
        }
    }
}
