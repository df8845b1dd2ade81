/*
 * Builds REST clients that post and delete API models at ApiUrl plus a resource name, sending the
 * API key as the Authorization header. Update posts the record as JSON. It turns transport errors,
 * 401 and 400 into exceptions and returns false for other non-200 answers. Delete never throws on
 * a bad answer and returns its result.
 */
using System;
using System.Net;
using Fennotor.WorkPlan.Web.Sync.ApiModels;
using Fennotor.WorkPlan.WebSync.Exceptions;
using Fennotor.WorkPlan.WebSync.Extensions;
using RestSharp;

namespace Fennotor.WorkPlan.WebSync.Services
{
    public class WebSyncClientService : IWebSyncClientService
    {
        readonly SyncSettings settings;

        public WebSyncClientService(SyncSettings settings)
        {
            this.settings = settings;
        }

        public IWebSyncClient<T> CreateClient<T>(string resource) where T : ApiModel
        {
            // The URL is joined by plain concatenation: an ApiUrl ending in "/" plus "orders"
            // gives ".../orders".
            return new WebSyncClient<T>(settings.ApiUrl + resource, settings.ApiKey);
        }

        private class WebSyncClient<T> : IWebSyncClient<T> where T : ApiModel
        {
            private readonly string url;
            private readonly RestClient rest;
            private readonly string apiKey;

            public WebSyncClient(string url, string apiKey)
            {
                this.url = url;
                this.apiKey = apiKey;
                rest = new RestClient(this.url);
                rest.AddDefaultHeader("Authorization", this.apiKey);
            }

            public bool Update(T record, out string statusText)
            {
                var request = new RestRequest(Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddBody(record);
                IRestResponse response = rest.Execute(request);

                // A timeout is treated as a transport error, like Error.
                if (response.ResponseStatus == ResponseStatus.Error || response.ResponseStatus == ResponseStatus.TimedOut)
                {
                    throw new TransportErrorException(response.ErrorMessage, response.ErrorException);
                }
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Exception("Received 401 Unauthorized response from web service. Make sure the API key is correct and try again.");
                }
                // BadRequestException lets the change handler store just the status text.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    throw new BadRequestException(response.GetStatusText());
                }
                // Any other error the REST client recorded is rethrown as is.
                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                statusText = response.GetStatusText();
                // Only a completed 200 counts as success; a code such as 500 returns false with
                // its status text.
                return response.ResponseStatus == ResponseStatus.Completed && response.StatusCode == HttpStatusCode.OK;
            }

            public bool Delete(int id, out string statusText)
            {
                // The ID is appended as a path segment under the client's URL, e.g.
                // ".../orders/42".
                var request = new RestRequest(id.ToString(), Method.DELETE);
                var response = rest.Execute(request);

                statusText = response.GetStatusText();
                // A record the web does not hold answers 404: it is gone, as the delete asks.
                return response.ResponseStatus == ResponseStatus.Completed && (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NotFound);
            }
        }
    }
}
