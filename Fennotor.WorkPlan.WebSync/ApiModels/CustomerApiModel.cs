/*
 * Customer record keyed by number, carrying only its name.
 */
namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class CustomerApiModel : ApiModel
    {
        public int No { get; set; }
        public string Name { get; set; }
    }
}
