/*
 * Employee record keyed by number, carrying only its name.
 */
namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class EmployeeApiModel : ApiModel
    {
        public int No { get; set; }
        public string Name { get; set; }
    }
}
