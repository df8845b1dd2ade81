/*
 * One work plan keyed by Id, with its type, an optional date range and last edit, optional numbers
 * for an order, employee, customer and hour activity, ten free dimension strings and a reference.
 */
using System;

namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class WorkPlanApiModel : ApiModel
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? AdmUserRef { get; set; }
        public DateTime? LastEdit { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A null in these reference fields leaves that reference unset.
        /// </summary>
        public int? OrderRef { get; set; }
        public int? EmployeeRef { get; set; }
        public int? CustomerRef { get; set; }
        public int? HourActivityRef { get; set; }
        public string Dim1 { get; set; }
        public string Dim2 { get; set; }
        public string Dim3 { get; set; }
        public string Dim4 { get; set; }
        public string Dim5 { get; set; }
        public string Dim6 { get; set; }
        public string Dim7 { get; set; }
        public string Dim8 { get; set; }
        public string Dim9 { get; set; }
        public string Dim10 { get; set; }
        public string Reference { get; set; }
    }
}
