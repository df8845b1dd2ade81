/*
 * One remark on a row, with the same fields as the ApprovalRemark entity except LastEdit; it does
 * not derive from ApiModel, so IWebSyncClient cannot carry it.
 */
using System;

namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class RemarkApiModel
    {
        public int Id { get; set; }
        public int RowId { get; set; }
        public string Message { get; set; }
        public int? CreatedByEmployeeRef { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime? FromTime { get; set; }
        public DateTime? ToTime { get; set; }
        public int? HandledByUserId { get; set; }
        public string HandledByUserName { get; set; }
    }
}
