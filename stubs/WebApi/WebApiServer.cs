/*
 * Stand-in for the work-plan web API (see README.md, "Stand-ins"), written from the sync's calls. It keeps
 * what is POSTed to a record resource under the record's key and deletes it on DELETE <resource>/<id>;
 * a work assignment whose work plan it does not hold is a bad request. Web users add approval changes
 * (POST approvalchanges) and remarks (POST remarks); GET approvalchanges?since= and remarks?since= answer
 * those newer than since, and POST remarks/<id> records who handled a remark. A wrong Authorization key
 * answers 401. Each request is logged on one line.
 * Usage: mono WebApi.exe <port> <api key>
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    public class WebApiServer
    {
        private static readonly Dictionary<string, string> RecordKeys = new Dictionary<string, string>
        {
            { "customers", "No" },
            { "employees", "No" },
            { "houractivities", "No" },
            { "orders", "No" },
            { "workplans", "Id" },
            { "workassignments", "RowId" }
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string apiKey;

        public WebApiServer(int port, string apiKey)
        {
            this.apiKey = apiKey;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// The records posted, by resource/key.
        /// </summary>
        public Dictionary<string, JObject> Records { get; } = new Dictionary<string, JObject>();
        public List<JObject> ApprovalChanges { get; } = new List<JObject>();
        public List<JObject> Remarks { get; } = new List<JObject>();

        public static void Main(string[] args)
        {
            new WebApiServer(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine($"web API stand-in on http://127.0.0.1:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Handle(listener.GetContext());
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            (int status, string answer) reply;
            lock (Records)
            {
                reply = request.Headers["Authorization"] != apiKey
                    ? (401, "Wrong API key.")
                    : Answer(request.HttpMethod, request.Url.AbsolutePath.Trim('/').Split('/'), request.QueryString["since"], body);
            }

            Console.WriteLine($"{DateTime.UtcNow:o} {request.HttpMethod} {request.Url.PathAndQuery} {reply.status}");
            // Errors come as a JSON object with a message, as web APIs answer them.
            byte[] bytes = Encoding.UTF8.GetBytes(reply.status == 200 ? reply.answer : JsonConvert.SerializeObject(new { Message = reply.answer }));
            context.Response.StatusCode = reply.status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int status, string answer) Answer(string method, string[] path, string since, string body)
        {
            string resource = path[0];
            List<JObject> entries = resource == "approvalchanges" ? ApprovalChanges : resource == "remarks" ? Remarks : null;
            string timeName = resource == "approvalchanges" ? "ChangedDateTime" : "CreatedDateTime";
            if (method == "GET" && entries != null && since != null)
            {
                DateTime after = DateTime.Parse(since, null, System.Globalization.DateTimeStyles.RoundtripKind).ToUniversalTime();
                return (200, JsonConvert.SerializeObject(entries.Where(e => (DateTime)e[timeName] > after)));
            }
            if (method == "POST" && entries != null && path.Length == 1)
            {
                var entry = JObject.Parse(body);
                if (entries == Remarks)
                {
                    entry["Id"] = Remarks.Count + 1;
                }
                // Whole milliseconds: the sync tracker's column keeps microseconds, and a finer time would make the
                // entry newer than the since it stored, so it would come back on the next run.
                entry[timeName] = new DateTime(DateTime.UtcNow.Ticks / 10000 * 10000, DateTimeKind.Utc);
                entries.Add(entry);
                return (200, entry.ToString());
            }
            if (method == "POST" && entries == Remarks)
            {
                JObject remark = Remarks.FirstOrDefault(r => (string)r["Id"] == path[1]);
                if (remark == null)
                {
                    return (404, "Unknown remark.");
                }
                var handled = JObject.Parse(body);
                remark["HandledByUserId"] = handled["HandledByUserId"];
                remark["HandledByUserName"] = handled["HandledByUserName"];
                return (200, "");
            }
            if (!RecordKeys.TryGetValue(resource, out string keyName))
            {
                return (404, "Unknown resource.");
            }
            if (method == "DELETE" && path.Length == 2)
            {
                return Records.Remove(resource + "/" + path[1]) ? (200, "") : (404, "Not found.");
            }
            if (method == "POST" && path.Length == 1)
            {
                var record = JObject.Parse(body);
                if (resource == "workassignments" && !Records.ContainsKey("workplans/" + record["WorkPlanRef"]))
                {
                    return (400, $"Unknown work plan: {record["WorkPlanRef"]}");
                }
                Records[resource + "/" + record[keyName]] = record;
                return (200, "");
            }
            return (404, "Not found.");
        }
    }
}
