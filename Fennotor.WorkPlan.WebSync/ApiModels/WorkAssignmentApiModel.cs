/*
 * One work assignment row, linked to a work plan through WorkPlanRef, with its date, amount,
 * optional time span, and confirmation and approval fields that may be absent.
 */
using System;

namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class WorkAssignmentApiModel : ApiModel
    {
        public int RowId { get; set; }
        public int WorkPlanRef { get; set; }
        public int Status { get; set; }
        public bool IsFinalized { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public DateTime? FromTime { get; set; }
        public DateTime? ToTime { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// For these nullable fields, null means no value was given, which is distinct from false
        /// or zero.
        /// </summary>
        public bool? IsConfirmed { get; set; }
        public DateTime? ConfirmationDateTime { get; set; }
        public int? ConfirmedByUserId { get; set; }
        public bool? IsApproved { get; set; }
        public int? EmployeeApprovalStatus { get; set; }
        public int? CompanyApprovalStatus { get; set; }
    }
}
