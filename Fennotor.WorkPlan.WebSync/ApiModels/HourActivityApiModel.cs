/*
 * Hour activity record keyed by number, with its name and visibility flag.
 */
namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    public class HourActivityApiModel : ApiModel
    {
        public int No { get; set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }
}
