/*
 * Maps the ApprovalSyncChanges table: the change type, table, column and record it concerns, and
 * when it happened.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Fennotor.WorkPlan.Data.EFModels.WorkPlan
{
    [Table("ApprovalSyncChanges")]
    public class ApprovalSyncChange
    {
        public int Id { get; set; }
        public string ChangeType { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public int RecordId { get; set; }
        public DateTime ChangedDateTime { get; set; }
    }
}
