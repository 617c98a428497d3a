/*
 * The server answers the first request with 503 and the second normally. The test expects
 * PostMutipart to send the same form again, return the second body, and leave exactly two recorded
 * requests.
 */
using System.Collections.Generic;
using System.Text;
using dormevik.common;
using Xunit;

namespace dormevik.Tests
{
    public class HttpClientsTests
    {
        [Fact]
        public void PostMutipartIsSentAgainAfterARefusal()
        {
            int count = 0;
            using (TestServer server = new TestServer((request, response) =>
            {
                if (++count == 1)
                {
                    // The status is set before Write, because writing the body starts the
                    // response; the 503 reply still carries the same JSON.
                    response.StatusCode = 503;
                }
                TestServer.Write(response, "{\"Ret\":0}");
            }))
            {
                List<FormDataItem> data = new List<FormDataItem>
                {
                    new FormDataItem("mediatype", "pic"),
                    new FormDataItem("media", "a.png", new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x99 }, 4)
                };

                string result = new HttpClients().PostMutipart(server.Url + "upload", data);

                Assert.Equal("{\"Ret\":0}", result);
                Assert.Equal(2, server.Requests.Count);
                string body = Encoding.UTF8.GetString(server.Requests[1].Body);
                Assert.Contains("name=\"mediatype\"\r\n\r\npic\r\n", body);
                Assert.Contains("name=\"media\"; filename=\"a.png\"\r\nContent-Type: image/png\r\n\r\n\uFFFDPNG\r\n", body);
            }
        }
    }
}
