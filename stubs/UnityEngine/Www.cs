// Stand-in for the engine (UnityEngine): web requests over HttpClient, for running the game's scripts off the engine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // The request runs in the background; a coroutine yielding it resumes once isDone.
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool done;
        private string failure;
        private byte[] data = new byte[0];

        public WWW(string url)
        {
            this.url = url;
            Send(() => client.GetAsync(url));
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Send(() => client.PostAsync(url, form.Content()));
        }

        private void Send(Func<Task<HttpResponseMessage>> request)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await request())
                    {
                        data = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    failure = e.Message;
                }
                finally
                {
                    done = true;
                }
            });
        }

        public string url { get; private set; }

        public bool isDone => done;

        public float progress => done ? 1f : 0f;

        // Null on success (2xx), else the status or the exception's message.
        public string error => done ? failure : null;

        public byte[] bytes => done ? data : new byte[0];

        public string text => done ? Encoding.UTF8.GetString(data) : string.Empty;

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s);

        public void Dispose()
        {
        }
    }

    // Posted as multipart form data: text fields as string parts, binary data as file parts.
    public class WWWForm
    {
        private sealed class Part
        {
            internal string name, value, fileName, mimeType;
            internal byte[] data;
        }

        private readonly List<Part> parts = new List<Part>();

        public void AddField(string fieldName, string value)
        {
            parts.Add(new Part { name = fieldName, value = value ?? string.Empty });
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            parts.Add(new Part { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? fieldName, mimeType = mimeType ?? "application/octet-stream" });
        }

        // The text fields, for stand-ins that take a form without sending it.
        internal IEnumerable<KeyValuePair<string, string>> Fields
        {
            get
            {
                foreach (Part p in parts)
                {
                    yield return new KeyValuePair<string, string>(p.name, p.data == null ? p.value : Encoding.UTF8.GetString(p.data));
                }
            }
        }

        private static string Quote(string s) => "\"" + s.Replace("\"", "%22") + "\"";

        internal HttpContent Content()
        {
            MultipartFormDataContent c = new MultipartFormDataContent();
            foreach (Part p in parts)
            {
                HttpContent part;
                ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue("form-data") { Name = Quote(p.name) };
                if (p.data == null)
                {
                    part = new StringContent(p.value, Encoding.UTF8);
                }
                else
                {
                    part = new ByteArrayContent(p.data);
                    part.Headers.ContentType = new MediaTypeHeaderValue(p.mimeType);
                    disposition.FileName = Quote(p.fileName);
                }
                part.Headers.ContentDisposition = disposition;
                c.Add(part);
            }
            return c;
        }
    }
}
