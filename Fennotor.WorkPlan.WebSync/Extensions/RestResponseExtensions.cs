using RestSharp;

namespace Fennotor.WorkPlan.WebSync.Extensions
{
    public static class RestResponseExtensions
    {
        /// <summary>
        /// The HTTP status and the body, for status texts and error messages.
        /// </summary>
        public static string GetStatusText(this IRestResponse response)
        {
            return $"{(int)response.StatusCode} {response.StatusDescription}: {response.Content}";
        }
    }
}
