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
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool done;
        private string failure;
        private byte[] data = new byte[0];

        public WWW(string url)
        {
            Send(() => client.GetAsync(url));
        }

        public WWW(string url, WWWForm form)
        {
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

        public bool isDone => done;

        // Null on success (2xx), else the status or the exception's message.
        public string error => done ? failure : null;

        public string text => done ? Encoding.UTF8.GetString(data) : string.Empty;

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s);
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

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            // A missing fileName becomes the field name here, where Unity uses the field name plus
            // ".dat"; a null mimeType is kept here, while Unity falls back to
            // application/octet-stream.
            parts.Add(new Part { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? fieldName, mimeType = mimeType });
        }

        private static string Quote(string s) => "\"" + s.Replace("\"", "%22") + "\"";

        internal HttpContent Content()
        {
            // Always multipart here; Unity posts a form with only text fields as
            // application/x-www-form-urlencoded and switches to multipart once binary data is
            // added.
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
