/*
 * Creates a typed web sync client for one named resource.
 */
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public interface IWebSyncClientService
    {
        IWebSyncClient<T> CreateClient<T>(string resource) where T : ApiModel;
    }
}
