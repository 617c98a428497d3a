/*
 * Wraps HttpWebRequest for GET, form, JSON and multipart POST calls that all carry the same
 * browser-like headers and the session cookies of the Wx singleton. Every request is decorated by
 * PretendWechat, either through GetResponseStream or inline in the multipart builder. Most helpers
 * run inside Retry, which allows two attempts five seconds apart. Responses are read as strings,
 * deserialized with Newtonsoft.Json, or loaded as a System.Drawing Image. FormDataItem describes
 * one multipart part, either a text field or file bytes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;

namespace dormevik.common
{
    /// <summary>
    /// One multipart part: the two-argument constructor makes a text field, and the four-argument
    /// one makes a file part.
    /// </summary>
    public class FormDataItem
    {
        public string Name;
        public string Value;
        public bool isFile;
        public string FileName;
        public byte[] Content;
        /// <summary>
        /// Number of bytes of Content to send, counted from the start; it may be less than
        /// Content.Length.
        /// </summary>
        public int ContentLength;

        public FormDataItem(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
        public FormDataItem(string name, string filename, byte[] content, int length)
        {
            this.isFile = true;
            this.Name = name;
            this.FileName = filename;
            this.Content = content;
            this.ContentLength = length;
        }
    }

    public class HttpClients
    {
        CookieContainer cookieContainer = new CookieContainer();

        public HttpClients() 
        {
            // Process-wide settings: each new instance raises the per-host connection limit and
            // restricts TLS to 1.2, replacing what Http.UploadWXImage may have set.
            ServicePointManager.DefaultConnectionLimit = 512;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        public CookieContainer CookieContainer { get { return this.cookieContainer; } }

        /// <summary>
        /// Sent as the Referer on every request and also as Origin when not empty.
        /// </summary>
        public string Referer = string.Empty;

        public string GetString(string url)
        {
            var result = string.Empty;
            // Retry returns the open response stream, which is read with the reader's default
            // UTF-8 decoding; disposing it ends the response.
            var respStream = this.Retry(() => this.GetResponseStream("GET", url));
            using (respStream)
            {
                var reader = new StreamReader(respStream);
                result = reader.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// Same as GetString but without Retry, so the first WebException reaches the caller.
        /// </summary>
        public string GetStringOnce(string url)
        {
            var result = string.Empty;
            var respStream = this.GetResponseStream("GET", url);
            using (respStream)
            {
                var reader = new StreamReader(respStream);
                result = reader.ReadToEnd();
            }
            return result;
        }

        public string PostMutipart(string url, List<FormDataItem> dataList)
        {
            var result = string.Empty;
            // Boundary is the fixed prefix plus the first 16 hex digits of a new GUID, shared by
            // all attempts of this call.
            string boundary = "----WebKitFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

            // The whole request, including writing the parts, sits inside the retried lambda, so a
            // second attempt rebuilds the body from dataList.
            var respStream = this.Retry(() =>
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.Accept = "*/*";
                request = this.PretendWechat(request);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                var dataStream = new StreamWriter(request.GetRequestStream());
                foreach (var item in dataList)
                {
                    if (item.isFile)
                    {
                        // For a file part, item.Name is the name value and item.FileName the
                        // filename. MimeMapping derives the Content-Type from the file name's
                        // extension, such as image/png for a .png name.
                        dataStream.Write(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n", boundary, item.Name, item.FileName, MimeMapping.GetMimeMapping(item.FileName)));
                        dataStream.Flush();
                        dataStream.BaseStream.Write(item.Content, 0, item.ContentLength);
                        dataStream.Write("\r\n");
                    }
                    else
                    {
                        dataStream.Write(
string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n",
                        boundary, item.Name, item.Value.ToString()));
                    }
                }
                // The boundary with a trailing -- ends the body after the last part.
                dataStream.Write("--" + boundary + "--\r\n");
                dataStream.Flush();
                dataStream.Close();

                var response = request.GetResponse() as HttpWebResponse;
                return response.GetResponseStream();
            });
            using (respStream)
            {
                var reader = new StreamReader(respStream);
                result = reader.ReadToEnd();
            }
            return result;
        }

        public string PostFormString(string url, string body)
        {
            var result = string.Empty;
            // body must already be url-encoded; it is written as-is.
            var respStream = this.Retry(() => this.GetResponseStream("POST", url, "application/x-www-form-urlencoded", body));
            using (respStream)
            {
                var reader = new StreamReader(respStream);
                result = reader.ReadToEnd();
            }
            return result;
        }

        public T PostJson<T>(string url, object body)
        {
            var result = string.Empty;
            // body is serialized to compact JSON and the reply deserialized into T, so a non-JSON
            // reply makes JsonConvert throw.
            var respStream = this.Retry(() => this.GetResponseStream("POST", url, "application/json;charset=UTF-8", JsonConvert.SerializeObject(body, Formatting.None)));
            using (respStream)
            {
                var reader = new StreamReader(respStream);
                result = reader.ReadToEnd();
            }
            var obj = JsonConvert.DeserializeObject<T>(result);
            return obj;
        }

        /// <summary>
        /// Creates, decorates and sends one request, returning the open response stream for the
        /// caller to dispose. A non-null body is written as UTF-8 through a StreamWriter, using
        /// ToString for non-string objects. Exceptions are not caught here; Retry or the caller
        /// handles them.
        /// </summary>
        public Stream GetResponseStream(string method, string url, string contentType = null, object body = null)
        {
            var request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = method;
            request = this.PretendWechat(request);
            if (contentType != null) { request.ContentType = contentType; }
            if (body != null)
            {
                var sw1 = new StreamWriter(request.GetRequestStream());
                sw1.Write(body);
                sw1.Flush();
                sw1.Close();
            }
            var resp = request.GetResponse() as HttpWebResponse;
            var respStream = resp.GetResponseStream();
            return respStream;
        }

        public Image GetImage(string url)
        {
            var respStream = this.Retry(() => this.GetResponseStream("GET", url));
            using (respStream)
            {
                // Decodes a copy of the response as an image, since the image needs its stream for
                // as long as it is used; data that is not a recognized image format makes
                // Image.FromStream throw ArgumentException.
                MemoryStream imageStream = new MemoryStream();
                respStream.CopyTo(imageStream);
                return Image.FromStream(imageStream);
            }
        }

        /// <summary>
        /// Applies the common headers, the shared wx.Cookie container, a 35-second timeout and no
        /// redirects, then returns the same request instance. With redirects off, a 3xx reply comes
        /// back as the response itself.
        /// </summary>
        public HttpWebRequest PretendWechat(HttpWebRequest request)
        {
            var wx = Singleton<Controller.Wx>.getInstance("");
            request.KeepAlive = true;
            request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/61.0.3163.100 Safari/537.36";
            // Responses are decompressed automatically here, so the string readers receive plain
            // text.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.Headers.Add("Accept-Encoding", "gzip,deflate");
            request.Headers.Add("Accept-Language", "zh-CN,zh;q=0.8,en;q=0.6,zh-TW;q=0.4");
            request.CookieContainer = wx.Cookie;
            request.AllowAutoRedirect = false;
            request.ServicePoint.Expect100Continue = false;
            request.Referer = Referer;
            request.Timeout = 35000;
            if (Referer != string.Empty)
                request.Headers.Add("Origin", Referer);
            return request;
        }

        /// <summary>
        /// Allows at most two attempts; only a WebException triggers the second one. The first
        /// failure sets count to 1 and waits 5 seconds; count &gt; 2 is false and the loop ends
        /// because count is no longer below 1. The final call then runs outside any catch, so its
        /// exception reaches the caller.
        /// </summary>
        private T Retry<T>(Func<T> func)
        {
            var count = 0;
            while (count < 1)
            {
                try
                {
                    return func.Invoke();
                }
                catch (WebException ex1)
                {
                    ex1.Response?.Close();
                    count++;
                    Thread.Sleep(5000);
                    if (count > 2)
                    {
                        throw ex1;
                    }
                    continue;
                }
            }
            return func.Invoke();
        }
    }
}
