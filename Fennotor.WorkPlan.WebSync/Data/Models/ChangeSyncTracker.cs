/*
 * One row per register, holding when it was last synced; the unique index on Register allows only
 * one row per name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Fennotor.WorkPlan.WebSync.Data.Models
{
    [Table("ChangeSyncTracker", Schema = "WorkPlanWebSync")]
    public class ChangeSyncTracker
    {
        [Key]
        public int RecordId { get; set; }

        /// <summary>
        /// A name longer than 50 characters, or a null name, fails EF validation on save.
        /// </summary>
        [Required, MaxLength(50), Index(IsUnique = true)]
        public string Register { get; set; }

        public DateTime SyncedDate { get; set; }
    }
}
