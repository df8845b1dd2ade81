/*
 * Sends or deletes one ApiModel record, returning success along with a status text.
 */
using Fennotor.WorkPlan.Web.Sync.ApiModels;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public interface IWebSyncClient<T> where T : ApiModel
    {
        bool Update(T record, out string statusText);
        bool Delete(int id, out string statusText);
    }
}
