/*
 * Runs Http against a local TestServer. RequestWebHttp must post JSON with a fixed Host header,
 * and a Set-Cookie from one answer must reach the next request and the shared Wx object. It must
 * return a failed BaseResponse when nothing listens. DownFile must save under imgTmp, and
 * UploadWXImage must send its multipart fields. LocalCreator, registered with
 * WebRequest.RegisterPrefix, lets the https upload host land on the plain-HTTP test server.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using dormevik.common;
using dormevik.Controller;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dormevik.Tests
{
    public class HttpTests
    {
        /// <summary>
        /// 把 https://file.{webhost}/ 转到本机测试服务器
        /// </summary>
        private class LocalCreator : IWebRequestCreate
        {
            public int Port;

            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp("http://127.0.0.1:" + Port + uri.PathAndQuery);
            }
        }

        [Fact]
        public void RequestWebHttpPostsJsonWithHostAndKeepsCookies()
        {
            // Passing "null" replaces the shared Wx, so cookies left by an earlier test cannot
            // appear on the first request checked below.
            Wx wx = Singleton<Wx>.getInstance("null");
            using (TestServer server = new TestServer((request, response) =>
            {
                response.Headers.Add("Set-Cookie", "webwx_data_ticket=T1; Path=/");
                TestServer.Write(response, "{\"BaseResponse\":{\"Ret\":0},\"Name\":\"小明\"}");
            }))
            {
                string body = "{\"BaseRequest\":{\"Uin\":\"1\"},\"Msg\":\"爽肤水\"}";
                string result = new Http().RequestWebHttp(server.Url + "cgi-bin/mmwebwx-bin/webwxinit", "POST", true, "", body);
                new Http().RequestWebHttp(server.Url + "cgi-bin/mmwebwx-bin/webwxsync", "GET", false, "", "");

                Assert.Equal("小明", JObject.Parse(result)["Name"].ToString());
                Assert.Equal("POST", server.Requests[0].Method);
                // The Host header is fixed by RequestWebHttp rather than taken from the URL;
                // TestServer's "*" prefix lets it still be accepted.
                Assert.Equal("wx.qq.com", server.Requests[0].Headers["Host"]);
                Assert.Equal(body, Encoding.UTF8.GetString(server.Requests[0].Body));
                Assert.Null(server.Requests[0].Headers["Cookie"]);
                // The second call, a GET, sends back the cookie that the first answer set, which
                // shows the cookies persist between Http instances.
                Assert.Contains("webwx_data_ticket=T1", server.Requests[1].Headers["Cookie"]);
                Assert.Equal("T1", Functions.GetCookieBykey(wx.Cookie, "webwx_data_ticket"));
            }
        }

        [Fact]
        public void RequestWebHttpGivesAFailedAnswerWhenNothingAnswers()
        {
            // FreePort hands back a port it has just released, so the request finds no listener;
            // the call is expected to return parseable JSON with a non-zero Ret instead of
            // throwing.
            string result = new Http().RequestWebHttp("http://127.0.0.1:" + TestServer.FreePort() + "/", "GET", false, "", "");

            Assert.NotEqual("0", JObject.Parse(result)["BaseResponse"]["Ret"].ToString());
        }

        [Fact]
        public void DownFileSavesUnderImgTmp()
        {
            byte[] image = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
            using (TestServer server = new TestServer((request, response) => response.OutputStream.Write(image, 0, image.Length)))
            {
                string path = new Http().DownFile(server.Url + "images/a.jpg", "down.jpg");

                Assert.Contains("imgTmp", path);
                Assert.Equal(image, File.ReadAllBytes(path));
                File.Delete(path);
            }
        }

        [Fact]
        public void UploadWXImageSendsTheMultipartFields()
        {
            Wx wx = Singleton<Wx>.getInstance("null");
            // UploadNum 3 is expected back as the id field WU_FILE_3, and PassTicket as the
            // pass_ticket field.
            wx.UploadNum = 3;
            wx.PassTicket = "PT9";
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0x41, 0x42, 0x43 });
            using (TestServer server = new TestServer((request, response) =>
            {
                response.Headers.Add("Set-Cookie", "webwx_data_ticket=T2; Path=/");
                TestServer.Write(response, request.Method == "POST" ? "{\"BaseResponse\":{\"Ret\":0},\"MediaId\":\"M1\"}" : "{}");
            }))
            {
                WebRequest.RegisterPrefix("https://file.upload" + server.Port + ".test/", new LocalCreator { Port = server.Port });
                // This GET only collects the cookie T2, which the upload must send as its
                // webwx_data_ticket field. It is Requests[0], the OPTIONS request is [1] and the
                // POST is [2].
                new Http().RequestWebHttp(server.Url + "cgi-bin/mmwebwx-bin/webwxinit", "GET", false, "", "");

                string result = new Http().UploadWXImage(file, "@me", "@@group", "{\"UploadType\":2}", "upload" + server.Port + ".test");

                Assert.Equal("M1", JObject.Parse(result)["MediaId"].ToString());
                TestServer.Request post = server.Requests[2];
                Assert.Equal("OPTIONS", server.Requests[1].Method);
                Assert.Equal("POST", post.Method);
                string body = Encoding.UTF8.GetString(post.Body);
                // These fields are separated by Environment.NewLine, unlike the \r\n expected from
                // PostMutipart.
                string n = Environment.NewLine;
                Assert.Contains("name=\"id\"" + n + n + "WU_FILE_3" + n, body);
                Assert.Contains("name=\"size\"" + n + n + "5" + n, body);
                Assert.Contains("name=\"mediatype\"" + n + n + "pic" + n, body);
                Assert.Contains("name=\"uploadmediarequest\"" + n + n + "{\"UploadType\":2}" + n, body);
                Assert.Contains("name=\"webwx_data_ticket\"" + n + n + "T2" + n, body);
                Assert.Contains("name=\"pass_ticket\"" + n + n + "PT9" + n, body);
                // size is the file's 5 bytes. The two non-ASCII leading bytes read back as
                // replacement characters and the rest as ABC, and the .jpg-less temp name still
                // gets image/jpeg.
                Assert.Contains("name=\"filename\"; filename=\"" + Path.GetFileName(file) + "\"" + n + "Content-Type: image/jpeg" + n + n + "\uFFFD\uFFFDABC" + n, body);
            }
            File.Delete(file);
        }
    }
}
