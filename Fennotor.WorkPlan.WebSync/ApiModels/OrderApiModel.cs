/*
 * Order record keyed by number, with a description and a customer name.
 */
namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class OrderApiModel : ApiModel
    {
        public int No { get; set; }
        public string Description { get; set; }
        public string CustomerName { get; set; }
    }
}
