/*
 * Pushes changes to the handled-by user of approval remarks to the web API. Sync reads the last
 * synced time and loads each UPDATE of ApprovalRemarks.HandledByUserId that is newer than it. For
 * each change it maps the local remark id to an external id through SyncApprovalRemarksLinks,
 * reads the remark's current handled-by values, and posts them to the remarks resource for that
 * external id. A failed change is reported and the loop moves on, but from then on the tracker
 * stops advancing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennotor.WorkPlan.Data.EFModels.WorkPlan;
using Fennotor.WorkPlan.Web.Sync.ApiModels;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Exceptions;
using Fennotor.WorkPlan.WebSync.Extensions;
using Fennotor.WorkPlan.WebSync.Factories;
using Fennotor.WorkPlan.WebSync.Services;
using RestSharp;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    /// <summary>
    /// The links read in Sync are written by RemarksSyncHandler, the type named here.
    /// </summary>
    [DependsOn(typeof(RemarksSyncHandler))]
    public class RemarksHandledSyncHandler : ISyncHandler
    {
        /// <summary>
        /// This is the tracker key for this handler's last synced change time. It is separate from
        /// the "Remarks" key used by RemarksSyncHandler.
        /// </summary>
        private const string SyncTrackerRegister = "RemarksHandled";

        private readonly ICancellationToken cancellationToken;
        private readonly IConnectionFactory connectionFactory;
        private readonly SyncSettings syncSettings;
        private readonly ISyncTrackerService syncTrackerService;
        private readonly IWebSyncContextFactory webSyncContextFactory;
        private readonly IWorkPlanDbContextFactory workPlanDbContextFactory;

        public RemarksHandledSyncHandler(
            ICancellationToken cancellationToken,
            IConnectionFactory connectionFactory,
            IWebSyncContextFactory webSyncContextFactory,
            IWorkPlanDbContextFactory workPlanDbContextFactory,
            ISyncTrackerService syncTrackerService,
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
            Console.WriteLine("Remarks Handled Sync!");

            // A cancelled run returns before any query and leaves the tracker unchanged.
            if (this.cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Get last sync revision
            var syncedDateTime = this.syncTrackerService.GetLastSynced(SyncTrackerRegister);

            // One client serves every change in the loop. Each request adds only the external id
            // as its resource, and every request carries the API key in the Authorization header.
            var client = new RestClient(this.syncSettings.ApiUrl + "remarks");
            client.AddDefaultHeader("Authorization", this.syncSettings.ApiKey);

            // Fetch all updated HandledByUserId
            List<ApprovalSyncChange> changes;
            using (var workPlanChangesContext = this.workPlanDbContextFactory.CreateUniTDbContext())
            {
                // Only changes strictly later than the tracker value are taken. ToList runs the
                // query before the context is disposed. If there are no changes, nothing is sent,
                // reported or tracked.
                changes = workPlanChangesContext.ApprovalSyncChanges
                    .Where(ch => ch.ChangeType == "UPDATE" && ch.TableName == "ApprovalRemarks" && ch.ColumnName == "HandledByUserId" && ch.ChangedDateTime > syncedDateTime)
                    .ToList();
            }

            // Once a change fails, the tracker stays before it, so that it is sent again on the next run.
            var failed = false;
            foreach (var change in changes)
            {
                var remarkId = change.RecordId;
                var changeDateTime = change.ChangedDateTime;

                try
                {
                    int externalId;

                    // Get external ID
                    using (var context = this.webSyncContextFactory.CreateWebSyncContext())
                    {
                        // If no link exists, the mapping error below is thrown; two links for one
                        // remark make SingleOrDefault throw. Both cases end in the catch as a
                        // failure.
                        var link = context.SyncApprovalRemarksLinks.Where(lnk => lnk.ApprovalRemarkId == remarkId).SingleOrDefault();

                        if (link == null)
                        {
                            throw new Exception(string.Format("External ID mapping not found for ApprovalRemark with ID {0}.", remarkId));    
                        }

                        externalId = link.ExternalId;
                    }

                    if (this.cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    var model = new RemarkApiModel { Id = remarkId };

                    using (var workPlanContext = this.workPlanDbContextFactory.CreateUniTDbContext())
                    {
                        // The values come from the current ApprovalRemarks row, not from the
                        // change row, so two changes to one remark both send its latest values.
                        var remark = workPlanContext.ApprovalRemarks.Where(ar => ar.Id == remarkId).FirstOrDefault();

                        if (remark == null)
                        {
                            throw new Exception(string.Format("Error retrieving ApprovalRemark with ID {0}. It may have been deleted after it was modified.", remarkId));
                        }

                        model.HandledByUserId = remark.HandledByUserId;
                        model.HandledByUserName = remark.HandledByUserName;
                    }

                    // Post changes to server
                    var request = new RestRequest(externalId.ToString(), Method.POST);
                    request.RequestFormat = DataFormat.Json;
                    request.AddBody(model);

                    var response = client.Execute(request);

                    // Handle response
                    if (response.ResponseStatus == ResponseStatus.Error)
                    {
                        // A transport failure and a non-OK status throw different exception types,
                        // but the catch below treats them the same way.
                        throw new TransportErrorException("Error syncing remark handled: " + response.ErrorMessage, response.ErrorException);
                    }
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        throw new Exception("Error syncing remark handled: " + response.GetStatusText());
                    }

                    // Save synctracker dateTime
                    if (!failed)
                    {
                        // Example: three changes come in time order and the second fails. The
                        // tracker holds the first change's time, and the third is still posted but
                        // not tracked, so the next run sends the second and third again.
                        this.syncTrackerService.SetLastSynced(SyncTrackerRegister, changeDateTime);
                    }

                    // Report status
                    statusReporter.ReportSuccess();
                }
                catch
                {
                    // The bare catch takes every exception in the try, including the lookups and
                    // the tracker write, and the loop continues with the next change.
                    failed = true;
                    statusReporter.ReportFailure();
                }
            }
        }
    }
}
