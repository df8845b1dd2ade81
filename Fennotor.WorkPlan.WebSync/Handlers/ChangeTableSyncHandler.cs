/*
 * Base for handlers that push rows of a local table to the web API, driven by a change-log table
 * of inserts, updates and deletes. Sync asks the changes service for pending change rows and takes
 * a lock on each one. It loads the record through the subclass's GetRecord and sends it with a
 * client built for LogRegisterName. The outcome is recorded on the lock, which writes it back when
 * disposed, and every outcome is also counted on the status reporter.
 */
using System;
using Fennotor.WorkPlan.Web.Sync.ApiModels;
using Fennotor.WorkPlan.WebSync.Data;
using Fennotor.WorkPlan.WebSync.Exceptions;
using Fennotor.WorkPlan.WebSync.Services;

namespace Fennotor.WorkPlan.WebSync.Handlers
{
    public abstract class ChangeTableSyncHandler<TApiModel> : ISyncHandler where TApiModel : ApiModel
    {
        readonly IConnectionFactory connectionFactory;
        readonly ICancellationToken cancellationToken;
        readonly IWebSyncChangesService webSyncChangesService;
        readonly IWebSyncClientService webSyncClientService;

        public ChangeTableSyncHandler(IConnectionFactory connectionFactory, ICancellationToken cancellationToken, IWebSyncChangesService webSyncChangesService, IWebSyncClientService webSyncClientService)
        {
            this.connectionFactory = connectionFactory;
            this.cancellationToken = cancellationToken;
            this.webSyncChangesService = webSyncChangesService;
            this.webSyncClientService = webSyncClientService;
        }

        /// <summary>
        /// A three-part name, database.schema.table; the change manager splits it on dots and needs
        /// all three parts.
        /// </summary>
        public abstract string TableName { get; }
        public abstract string LogRegisterName { get; }
        /// <summary>
        /// Extra SQL conditions ANDed onto the pending-change query. The default is empty, so only
        /// the sync-status filter applies.
        /// </summary>
        public virtual string[] WhereConditions { get; } = new string[0];

        /// <summary>
        /// Returns the API model for the row with this ID, or null when no row exists, which marks
        /// the change invalid.
        /// </summary>
        protected abstract TApiModel GetRecord(int id);

        /// <summary>
        /// By default the record is posted, and a false result from Update becomes Fail with the
        /// returned text. Subclasses can override this to return Invalid or to do other work.
        /// </summary>
        protected virtual ChangeResult ProcessChange(TApiModel record, IWebSyncClient<TApiModel> webSyncClient)
        {
            var success = webSyncClient.Update(record, out string statusText);
            if (success)
            {
                return new ChangeResult { Status = ChangeStatus.Success };
            }

            return new ChangeResult { Status = ChangeStatus.Fail, StatusText = statusText };
        }

        public void Sync(ISyncHandlerStatusReporter statusReporter)
        {
            Console.WriteLine(TableName + " Sync!");
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            IWebSyncChangesTableManager changeManager = webSyncChangesService.CreateForTable(TableName, WhereConditions);
            Change[] changedIds = changeManager.GetChangedIds();
            IWebSyncClient<TApiModel> webSyncClient = webSyncClientService.CreateClient<TApiModel>(LogRegisterName);

            // Process individual changes:
            foreach (Change change in changedIds)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // GetLock returns null when another worker locked this change less than ten
                // minutes ago, and the change is then skipped. Disposing the lock writes its
                // status; a lock given no outcome is stored as failed (-1).
                using (IChangeLock changeLock = changeManager.GetLock(change.Id))
                {
                    // Something else might be getting it? or We got the lock after it was completed by one in another thread?
                    if (changeLock == null)
                    {
                        continue;
                    }

                    int id = change.AffectedId;
                    // Inserts and updates both send the full current record, so only the row's
                    // present state matters, not which kind of change it was.
                    if (change.ChangeType == "insert" || change.ChangeType == "update")
                    {
                        TApiModel foundRecord = GetRecord(id);
                        if (foundRecord == null)
                        {
                            changeLock.Invalid($"{TableName} record not found with ID: {id}");
                            statusReporter.ReportFailure();
                            continue;
                        }

                        try
                        {
                            ChangeResult result = ProcessChange(foundRecord, webSyncClient);
                            switch (result.Status)
                            {
                                case ChangeStatus.Success:
                                    changeLock.Complete();
                                    statusReporter.ReportSuccess();
                                    break;
                                case ChangeStatus.Fail:
                                    changeLock.Fail(result.StatusText);
                                    statusReporter.ReportFailure();
                                    break;
                                case ChangeStatus.Invalid:
                                    changeLock.Invalid(result.StatusText);
                                    statusReporter.ReportFailure();
                                    break;
                                // None, the default, reaches this throw; the catch below records
                                // it as a failure with the exception text.
                                default:
                                    throw new Exception("Change was not processed!");
                            }

                            continue;
                        }
                        catch (BadRequestException bre)
                        {
                            changeLock.Fail(bre.Message);
                            statusReporter.ReportFailure();
                            continue;
                        }
                        catch (Exception ex)
                        {
                            changeLock.Fail(ex.ToString());
                            statusReporter.ReportFailure();
                            continue;
                        }
                    }

                    // A delete needs only the ID, so GetRecord is not called. A change type other
                    // than insert, update or delete matches no branch and is released with the
                    // default failed status.
                    if (change.ChangeType == "delete")
                    {
                        bool success = webSyncClient.Delete(id,out var statusText);
                        if (success)
                        {
                            changeLock.Complete();
                            statusReporter.ReportSuccess();
                            continue;
                        }

                        changeLock.Fail(statusText);
                        statusReporter.ReportFailure();
                    }
                }
            }
        }

        /// <summary>
        /// Result of ProcessChange; StatusText is stored on the change row for Fail and Invalid.
        /// </summary>
        protected class ChangeResult
        {
            public ChangeStatus Status { get; set; }
            public string StatusText { get; set; }
        }

        /// <summary>
        /// None is the zero value, so a ChangeResult whose Status is never set ends in the
        /// exception above.
        /// </summary>
        protected enum ChangeStatus
        {
            None,
            Success,
            Fail,
            Invalid
        }
    }
}
