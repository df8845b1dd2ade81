/*
 * One column's new value for a row and the time it changed; it does not derive from ApiModel, so
 * IWebSyncClient cannot carry it.
 */
using System;

namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class ApprovalChangeApiModel
    {
        public int RowId { get; set; }
        public string ColumnName { get; set; }
        public string NewValue { get; set; }
        public DateTime ChangedDateTime { get; set; }
    }
}
