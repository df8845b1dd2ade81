using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Fennotor.WorkPlan.WebSync.Data.Models
{
    /// <summary>
    /// Links a local approval remark to the id the web service gave it.
    /// </summary>
    [Table("SyncApprovalRemarksLinks", Schema = "WorkPlanWebSync")]
    public class SyncApprovalRemarksLink
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ApprovalRemarkId { get; set; }

        [Column("ApprovalRemarkNextId")]
        public int ExternalId { get; set; }
    }
}
