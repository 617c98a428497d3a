/*
 * Sends requests to the chat web service in three styles. HttpClient-based GET and form POST build
 * a fresh cookie container from a cookie string on each call. HttpWebRequest calls share the
 * cookie container held by the Wx singleton, so session cookies carry over from one call to the
 * next. A two-step image upload does an OPTIONS preflight, then streams a multipart POST. The
 * constructor fetches the singleton once, and later methods read its Cookie, UploadNum and
 * PassTicket fields. Failures end differently per method: a logged empty string, a rethrow, a
 * fixed JSON body, or an alert and null.
 */
using dormevik.Controller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace dormevik.common
{
    class Http
    {
        /// <summary>
        /// Shared session object; its Cookie container is reused by RequestWebHttp and the upload,
        /// so cookies set by one response are sent with the next request.
        /// </summary>
        private Wx wx;
        public Http()
        {
            // Singleton lookup with an empty key, so every Http instance sees the same Wx state.
            wx = Singleton<Wx>.getInstance("");
        }
        Dictionary<string, string> uploadMedia = new Dictionary<string, string>();
        /// <summary>
        /// Performs a GET and returns the body as text, or an empty string if anything throws. When
        /// a cookie string is given, Functions.SetCookie turns it into a container and redirects
        /// are followed with those cookies. With the default argument no cookies are sent at all.
        /// </summary>
        public string GetHttp(string url, string cookie = "")
        {
            string result = ""; 
            try
            {
                System.Net.Http.HttpClient http;
                if (cookie != "")
                {
                    CookieContainer cc = Functions.SetCookie(cookie);

                    System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler()
                    {
                        CookieContainer = cc,
                        AllowAutoRedirect = true,
                        UseCookies = true
                    };
                    http = new System.Net.Http.HttpClient(handler);
                }
                else
                {
                    http = new System.Net.Http.HttpClient();
                }
                // The browser-like user agent and wildcard Accept header are added on each call
                // because the client is created per call.
                http.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0 (Windows NT 5.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/47.0.2526.80 Safari/537.36");
                http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));
                // Blocks on .Result, so the calling thread waits for the whole response; a failure
                // surfaces as an AggregateException caught below.
                var response = http.GetAsync(url).Result;
                result = response.Content.ReadAsStringAsync().Result;
                http.Dispose();
            }
            catch (Exception ex)
            {
                // Only the log records the error; the caller receives the empty result and gets no
                // exception.
                Logs.WriteFile(ex.ToString());
            }
            return result;
        }
        /// <summary>  
        /// Post数据接口  
        /// </summary>  
        /// <param name="url">Post的地址</param>  
        /// <param name="paramList">Post的数据</param>  
        /// <param name="cookie">cookie</param>  
        /// <returns></returns>  
        public string PostHttp(string url, List<KeyValuePair<string, string>> paramList, string cookie = "")
        {
            // paramList is sent as application/x-www-form-urlencoded, so duplicate keys stay as
            // separate pairs in list order.
            string result = "";
            try
            {
                System.Net.Http.HttpClient http;
                if (cookie != "")
                {
                    CookieContainer cc = Functions.SetCookie(cookie);

                    System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler()
                    {
                        CookieContainer = cc,
                        AllowAutoRedirect = true,
                        UseCookies = true
                    };
                    http = new System.Net.Http.HttpClient(handler);
                }
                else
                {
                    http = new System.Net.Http.HttpClient();
                }
                http.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0 (Windows NT 5.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/47.0.2526.80 Safari/537.36");
                // Unlike GetHttp, no Accept header is added, and the url goes through the Uri
                // constructor, so a malformed url throws before any request is sent.
                var response = http.PostAsync(new Uri(url), new System.Net.Http.FormUrlEncodedContent(paramList)).Result;
                result = response.Content.ReadAsStringAsync().Result;
                http.Dispose();
            }
            catch (Exception ex)
            {
                // Errors propagate to the caller here rather than being logged and swallowed as in
                // GetHttp.
                throw ex;
            }
            return result;
        }
        //获取数据
        public string RequestWebHttp(string url, string method = "GET", bool redirect = true, string cookie = "", string postData = "")
        {
            // Declared outside the try so the finally block can close the response and abort the
            // request on every path.
            HttpWebRequest request = null;
            HttpWebResponse wer = null;

            try
            {
                // Forces a full garbage collection before every request, blocking this thread
                // while it runs.
                GC.Collect();
                // Lazily creates the shared container on first use; later calls and the upload
                // reuse that same container as the session store.
                if (wx.Cookie == null)
                {
                    wx.Cookie = new CookieContainer();
                }
                request = (HttpWebRequest)WebRequest.Create(url);
                request.ContentType = "application/json";
                request.Method = method;
                request.Timeout = 40000;
                request.AllowAutoRedirect = redirect;
                request.CookieContainer = wx.Cookie;
                request.Accept = "application/json, text/plain, */*";
                request.Referer = "https://wx.qq.com/?&lang=zh_CN";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:59.0) Gecko/20100101 Firefox/59.0";
                // Host is fixed to the service's main host whatever the url, so requests to other
                // hosts still carry this header.
                request.Host = "wx.qq.com";
                // Overrides the content type set earlier; only this value with the charset is
                // sent.
                request.ContentType = "application/json;charset=utf-8";
                // An explicit cookie string is added as a raw header on top of the cookies that
                // come from the shared container.
                if (!string.IsNullOrEmpty(cookie))
                    request.Headers.Add("cookie", cookie);
                // Turns off the Expect: 100-continue handshake, so a POST body is sent with the
                // headers instead of waiting for an interim reply.
                if (method == "POST")
                    request.ServicePoint.Expect100Continue = false;
                // A body is written only for POST with non-empty data. ContentLength is the UTF-8
                // byte count, set before the stream is opened; a 10-character ASCII body gives 10,
                // while each Chinese character adds 3.
                if (method == "POST" && postData != "")
                {
                    byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                    request.ContentLength = postBytes.Length;
                    Stream postDataStream = request.GetRequestStream();
                    postDataStream.Write(postBytes, 0, postBytes.Length);
                    postDataStream.Close();
                }
                wer = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(wer.GetResponseStream(), Encoding.UTF8);//UTF8
                string dataStr = sr.ReadToEnd();
                wer.Close();
                sr.Close();
                return dataStr;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.WriteLine("----url--" + url);
                GC.Collect();
                // Any failure, including the 40-second timeout and non-success statuses that
                // GetResponse raises as WebException, returns this fixed JSON with Ret -1 instead
                // of throwing, so callers that check Ret see the failure.
                return "{\"BaseResponse\": {\"Ret\": -1,\"ErrMsg\": \"请求失败\"}}";
            }
            finally
            {
                // Runs after the return value is computed; closing the response and aborting the
                // request release the connection even after success.
                if (wer != null) wer.Close();
                if (request != null) request.Abort();
            }
        }
        /// <summary>
        /// Sends an OPTIONS request shaped like a browser's cross-origin preflight for a POST to
        /// the file host. Returns the response body, or null after showing the exception message
        /// in an alert.
        /// </summary>
        public string SendOptionsRequest(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "OPTIONS";
                request.Timeout = 30000;
                request.AllowAutoRedirect = false;
                request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                request.AllowWriteStreamBuffering = false;
                request.Referer = "https://wx.qq.com/?&lang=zh_CN";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:59.0) Gecko/20100101 Firefox/59.0";
                request.Host = "file.wx.qq.com";
                request.Headers.Add("Accept-Encoding", "gzip,deflate,br");
                request.Headers.Add("Accept-Language", "zh-CN,zh;q=0.8,zh-TW;q=0.7,zh-HK;q=0.5,en-US;q=0.3,en;q=0.2");
                request.Headers.Add("Access-Control-Request-Method", "POST");
                request.Headers.Add("Origin", "https://wx.qq.com");
                // GetResponse throws for non-success statuses, which lands in the catch below.
                HttpWebResponse wer = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(wer.GetResponseStream());
                string jsonStr = sr.ReadToEnd();
                wer.Close();
                sr.Close();
                return jsonStr;
            }
            catch (Exception ex)
            {
                Functions.Alert(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 使用webclient下载微信的图片
        /// </summary>
        /// <param name="url"></param>
        /// <param name="saveName"></param>
        /// <returns></returns>
        public string DownFile(string url, string saveName = "")
        {
            // Saves into an imgTmp folder under the current working directory, creating the folder
            // if missing, and returns the full path. WebClient.DownloadFile overwrites an existing
            // file of the same name, and download errors are not caught here.
            string basePath = Environment.CurrentDirectory + "\\imgTmp\\";
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);
            string path = string.Format(basePath + saveName);
            WebClient wc = new WebClient();
            wc.DownloadFile(url, path);
            wc.Dispose();
            return path;
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="ImgFilePath">图片文件</param>
        /// <param name="MyUserID">string 当前用户ID</param>
        /// <param name="TOUserID">string 需要发送的用户ID</param>
        /// <param name="body">请求体内容</param>
        /// <returns>上传后的返回结果</returns>
        public string UploadWXImage(string ImgFilePath, string MyUserID, string TOUserID, string body, string webhost= "wx.qq.com")
        {
            // The Functions.GetRandom(15) result becomes the boundary suffix, appended to the
            // fixed WebKitFormBoundary prefix in both the header and the body.
            string boundary = Functions.GetRandom(15);
            FileInfo imgInfo = new FileInfo(ImgFilePath);
            string uploadMediaRequest = "https://file." + webhost + "/cgi-bin/mmwebwx-bin/webwxuploadmedia?f=json";

            // These ServicePointManager settings are process-wide and affect every later request
            // in the program. They allow up to 5000 connections per host, send TCP keep-alive
            // probes after 3 seconds idle at 3-second intervals, and permit TLS 1.0 to 1.2.
            ServicePointManager.DefaultConnectionLimit = 5000;
            ServicePointManager.SetTcpKeepAlive(true, 3000, 3000);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string uploadUrl = "https://file." + webhost + "/cgi-bin/mmwebwx-bin/webwxuploadmedia?f=json";
            // First step, an OPTIONS preflight to the upload URL; its body is read into
            // responseStr_1st and not used further.
            HttpWebRequest _WebReq1st = (HttpWebRequest)WebRequest.Create(uploadUrl);
            _WebReq1st.Method = "OPTIONS";
            _WebReq1st.Accept = "application/x-ms-application, image/jpeg, application/xaml+xml, image/gif, image/pjpeg, application/x-ms-xbap, application/vnd.ms-powerpoint, application/msword, application/vnd.ms-excel,application/json, text/plain, */*";
            _WebReq1st.Referer = "https://" + webhost + "/";
            _WebReq1st.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C; .NET4.0E)";
            _WebReq1st.Headers.Add("Accept-Encoding", "gzip, deflate");
            _WebReq1st.ServicePoint.Expect100Continue = false;
            _WebReq1st.Connection = "KeepAlive";
            _WebReq1st.Headers.Add("Origin", _WebReq1st.Referer.Substring(0, _WebReq1st.Referer.Length - 1));
            // Nothing here catches a failed preflight, so its exception aborts the upload before
            // the image file is opened.
            StreamReader sr_1st = new StreamReader(_WebReq1st.GetResponse().GetResponseStream());
            string responseStr_1st = sr_1st.ReadToEnd();
            sr_1st.Close();

            // Second step, the real multipart POST, sent with the shared session cookies and
            // without following redirects.
            HttpWebRequest _WebReq2nd = (HttpWebRequest)WebRequest.Create(uploadMediaRequest);
            _WebReq2nd.AllowAutoRedirect = false;
            _WebReq2nd.Method = "POST";
            _WebReq2nd.Accept = "application/x-ms-application, image/jpeg, application/xaml+xml, image/gif, image/pjpeg, application/x-ms-xbap, application/vnd.ms-powerpoint, application/msword, application/vnd.ms-excel,application/json, text/plain, */*";
            _WebReq2nd.Referer = "https://" + webhost + "/";
            _WebReq2nd.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C; .NET4.0E)";
            _WebReq2nd.Headers.Add("Accept-Encoding", "gzip, deflate");
            _WebReq2nd.CookieContainer = wx.Cookie;
            _WebReq2nd.ContentType = "multipart/form-data; boundary=----WebKitFormBoundary" + boundary;
            _WebReq2nd.ServicePoint.Expect100Continue = false;
            _WebReq2nd.Connection = "KeepAlive";
            _WebReq2nd.Headers.Add("Origin", _WebReq2nd.Referer.Substring(0, _WebReq2nd.Referer.Length - 1));

            // Parts go straight into the request stream in a fixed order: id, name, type,
            // lastModifiedDate, size, mediatype, uploadmediarequest, webwx_data_ticket,
            // pass_ticket, then the file. Each part is a delimiter line, a Content-Disposition
            // line, a blank line and the value. The delimiter is two more dashes than the boundary
            // in the header, as multipart requires.
            Stream stream = _WebReq2nd.GetRequestStream();
            byte[] bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"id\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // id is WU_FILE_ followed by the session's UploadNum, so 3 gives WU_FILE_3; this
            // method reads the counter but never changes it.
            bytes = Encoding.UTF8.GetBytes("WU_FILE_" + wx.UploadNum.ToString() + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"name\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes(imgInfo.Name + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"type\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // Both this type field and the file part's Content-Type are always image/jpeg,
            // whatever the file's real format.
            bytes = Encoding.UTF8.GetBytes("image/jpeg" + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"lastModifiedDate\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // The "r" format writes the RFC 1123 form ending in GMT.
            bytes = Encoding.UTF8.GetBytes(imgInfo.LastWriteTimeUtc.ToString("r") + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"size\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // size is the file length in bytes from FileInfo, so a 2048-byte file sends 2048.
            bytes = Encoding.UTF8.GetBytes(imgInfo.Length.ToString() + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"mediatype\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("pic" + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"uploadmediarequest\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // body is the caller's upload request text, written unchanged.
            bytes = Encoding.UTF8.GetBytes(body + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"webwx_data_ticket\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // The data ticket is read from the shared cookie container through
            // Functions.GetCookieBykey.
            bytes = Encoding.UTF8.GetBytes(Functions.GetCookieBykey(wx.Cookie, "webwx_data_ticket") + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"pass_ticket\"" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // A null PassTicket is sent as the literal text undefined.
            bytes = Encoding.UTF8.GetBytes((wx.PassTicket == null ? "undefined" : wx.PassTicket) + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("------WebKitFormBoundary" + boundary + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"filename\"; filename=\"" + imgInfo.Name + "\"" + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("Content-Type: image/jpeg" + Environment.NewLine + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // Copies the image one byte at a time into the request stream, then closes the
            // FileStream, so a failed reply leaves no handle on the file.
            FileStream fileStream = imgInfo.OpenRead();
            int byteStep;
            while ((byteStep = fileStream.ReadByte()) != -1)
            {
                stream.WriteByte((byte)byteStep);
            }
            fileStream.Close();
            // A newline ends the file content, then the delimiter followed by -- closes the whole
            // body.
            bytes = Encoding.UTF8.GetBytes(Environment.NewLine + "------WebKitFormBoundary" + boundary);
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes("--" + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // Closing the request stream completes the body; the response is requested only after
            // this.
            stream.Flush();
            stream.Close();
            _WebReq2nd.KeepAlive = true;
            _WebReq2nd.Timeout = 30000;


            GC.Collect();
            HttpWebResponse _HttpWResp = null;
            try
            {
                Console.WriteLine("正在上传图片");
                // Waits for the server's reply; a WebException from here is rethrown to the
                // caller.
                _HttpWResp = (HttpWebResponse)_WebReq2nd.GetResponse();
                Console.WriteLine("上传图片完成");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            String responseString = String.Empty;

            // The body is decoded by hand according to Content-Encoding: gzip, then deflate,
            // otherwise raw UTF-8. This request does not set AutomaticDecompression, so nothing
            // decompresses it automatically. The gzip branch uses StreamReader's default encoding,
            // which is also UTF-8.
            if (_HttpWResp.ContentEncoding.ToLower().Contains("gzip"))
                using (Stream s = new System.IO.Compression.GZipStream(_HttpWResp.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress))
                    using (StreamReader reader = new StreamReader(s))
                    {
                        responseString = reader.ReadToEnd();
                        s.Close();
                    }
            else if (_HttpWResp.ContentEncoding.ToLower().Contains("deflate"))
                using (Stream s = new System.IO.Compression.DeflateStream(_HttpWResp.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress))
                    using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                    {
                        responseString = reader.ReadToEnd();
                        s.Close();
                    }
            else
                using (Stream s = _HttpWResp.GetResponseStream())
                    using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                    {
                        responseString = reader.ReadToEnd();
                        s.Close();
                    }
            // Cleanup aborts the request and closes the response.
            _WebReq2nd.Abort();
            _HttpWResp.Close();
            _HttpWResp = null;
            _WebReq2nd = null;
            fileStream.Close();
            GC.Collect();
            // Returns the upload reply as text, undecoded JSON from the ?f=json endpoint.
            return responseString;
        }
    }
}
