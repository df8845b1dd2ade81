/*
 * Holds the web API base URL and the key sent as the Authorization header.
 */
namespace Fennotor.WorkPlan.WebSync
{
    public class SyncSettings
    {
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
    }
}
