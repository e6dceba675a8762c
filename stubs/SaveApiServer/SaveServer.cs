// Stand-in for the game's save server (WebApi/webapi.php): keeps each player's cloud record in memory, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.WebUtilities;

namespace SaveApiServer
{
    public sealed class SaveServer : IDisposable
    {
        public const string Path = "/WebApi/webapi.php";

        readonly List<JsonObject> records = new List<JsonObject>();
        readonly object gate = new object();
        HttpListener listener;
        Thread thread;

        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port + Path;

        public static SaveServer StartOnFreePort()
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var server = new SaveServer();
                try
                {
                    server.Start(port);
                    return server;
                }
                catch (HttpListenerException) when (attempt < 10)
                {
                    server.Dispose();
                }
            }
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Port = port;
            thread = new Thread(Serve) { IsBackground = true, Name = "SaveServer" };
            thread.Start();
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            if (l != null && l.IsListening)
            {
                l.Stop();
            }
            l?.Close();
        }

        // Test hooks: the stored record for an id as JSON text (null when none), and storing content as if posted.
        public string Lookup(string fbId, string playId)
        {
            lock (gate)
            {
                return Find(fbId, playId).FirstOrDefault()?.ToJsonString();
            }
        }

        public void Store(string fbId, string playId, string contentJson)
        {
            lock (gate)
            {
                Merge(fbId, playId, JsonNode.Parse(contentJson).AsObject());
            }
        }

        void Serve()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            int code = 200;
            string answer;
            try
            {
                var request = context.Request;
                if (request.Url.AbsolutePath != Path)
                {
                    code = 404;
                    answer = Error("not found");
                }
                else if (request.HttpMethod == "GET")
                {
                    answer = Get(request.QueryString);
                }
                else if (request.HttpMethod == "POST")
                {
                    answer = Post(ReadForm(request.ContentType, request.InputStream));
                }
                else
                {
                    code = 405;
                    answer = Error("method not allowed");
                }
            }
            catch (Exception e)
            {
                answer = Error(e.Message);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = code;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException)
            {
            }
        }

        static string Error(string message) => new JsonObject { ["status"] = -1, ["errorMessage"] = message }.ToJsonString();

        string Get(NameValueCollection query)
        {
            string fbId = query["fbId"], playId = query["playId"];
            if (string.IsNullOrEmpty(fbId) && string.IsNullOrEmpty(playId))
            {
                return Error("no fbId or playId given");
            }
            lock (gate)
            {
                var found = Find(fbId, playId).FirstOrDefault();
                var details = found == null ? new JsonObject() : found.DeepClone();
                return new JsonObject { ["status"] = 0, ["details"] = details }.ToJsonString();
            }
        }

        string Post(Dictionary<string, string> form)
        {
            form.TryGetValue("fbId", out var fbId);
            form.TryGetValue("playId", out var playId);
            if (!form.TryGetValue("content", out var contentText))
            {
                return Error("no content");
            }
            JsonObject content;
            try
            {
                content = JsonNode.Parse(contentText) as JsonObject;
            }
            catch (JsonException)
            {
                content = null;
            }
            if (content == null)
            {
                return Error("content is not a JSON object");
            }
            fbId = string.IsNullOrEmpty(fbId) ? (string)content["fbId"] : fbId;
            playId = string.IsNullOrEmpty(playId) ? (string)content["playId"] : playId;
            if (string.IsNullOrEmpty(fbId) && string.IsNullOrEmpty(playId))
            {
                return Error("no fbId or playId given");
            }
            lock (gate)
            {
                Merge(fbId, playId, content);
            }
            return new JsonObject { ["status"] = 0 }.ToJsonString();
        }

        IEnumerable<JsonObject> Find(string fbId, string playId)
        {
            // A record found by its Facebook id comes before one found by its Play Games id.
            return records.Where(r => !string.IsNullOrEmpty(fbId) && (string)r["fbId"] == fbId)
                .Concat(records.Where(r => !string.IsNullOrEmpty(playId) && (string)r["playId"] == playId))
                .Distinct().ToList();
        }

        // Records of both ids become one (the ids are linked); then the posted fields, levels, stats and achievements go in.
        void Merge(string fbId, string playId, JsonObject content)
        {
            var found = Find(fbId, playId).ToList();
            var record = found.FirstOrDefault();
            if (record == null)
            {
                record = new JsonObject();
                records.Add(record);
            }
            foreach (var other in found.Skip(1))
            {
                records.Remove(other);
                MergeInto(record, other, keepFields: true);
            }
            MergeInto(record, content, keepFields: false);
            if (!string.IsNullOrEmpty(fbId))
            {
                record["fbId"] = fbId;
            }
            if (!string.IsNullOrEmpty(playId))
            {
                record["playId"] = playId;
            }
        }

        static void MergeInto(JsonObject record, JsonObject content, bool keepFields)
        {
            foreach (var pair in content.ToList())
            {
                if (pair.Key == "levels" || pair.Key == "stats" || pair.Key == "achievements")
                {
                    MergeList(record, pair.Key, pair.Value as JsonArray, pair.Key == "levels" ? "levelId" : "name", pair.Key != "achievements");
                }
                else if (!keepFields || !record.ContainsKey(pair.Key))
                {
                    record[pair.Key] = pair.Value?.DeepClone();
                }
            }
        }

        // Entries are matched by key; a level's or stat's posted fields replace the stored ones, an achievement keeps its first unlock.
        static void MergeList(JsonObject record, string name, JsonArray posted, string key, bool replace)
        {
            if (!(record[name] is JsonArray stored))
            {
                stored = new JsonArray();
                record[name] = stored;
            }
            if (posted == null)
            {
                return;
            }
            foreach (var entry in posted.OfType<JsonObject>())
            {
                var id = entry[key]?.ToString();
                var old = stored.OfType<JsonObject>().FirstOrDefault(e => e[key]?.ToString() == id);
                if (old == null)
                {
                    stored.Add(entry.DeepClone());
                }
                else
                {
                    foreach (var field in entry.ToList())
                    {
                        if (replace || !old.ContainsKey(field.Key))
                        {
                            old[field.Key] = field.Value?.DeepClone();
                        }
                    }
                }
            }
        }

        // Form fields of a multipart/form-data body, as UTF-8 text.
        static Dictionary<string, string> ReadForm(string contentType, Stream body)
        {
            var form = new Dictionary<string, string>();
            string boundary = MediaTypeHeaderValue.Parse(contentType).Parameters
                .FirstOrDefault(p => p.Name == "boundary")?.Value?.Trim('"');
            if (string.IsNullOrEmpty(boundary))
            {
                throw new InvalidDataException("multipart body without boundary");
            }
            var reader = new MultipartReader(boundary, body);
            for (var section = reader.ReadNextSectionAsync().Result; section != null; section = reader.ReadNextSectionAsync().Result)
            {
                string name = ContentDispositionHeaderValue.Parse(section.ContentDisposition).Name.Trim('"');
                form[name] = new StreamReader(section.Body, Encoding.UTF8).ReadToEnd();
            }
            return form;
        }
    }
}
