namespace Fennotor.WorkPlan.Web.Sync.ApiModels
{
    /// <summary>
    /// A record that a change-table handler sends to the web service.
    /// </summary>
    public abstract class ApiModel
    {
    }
}
