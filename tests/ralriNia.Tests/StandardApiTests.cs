/*
 * Exercises the API class end to end: each test starts a one-shot HTTP listener with Serve, points
 * a call at its URL and checks the returned status, flags and deserialized result. Serve's task
 * records what the server received, so the test can await it to check the method, path and header
 * that went out. A listener stops itself after its single reply, so tests that ignore the task
 * need no cleanup. The tests cover JSON success bodies, value-type replies, broken bodies,
 * problem+json and 401 reason phrases, a URL without a scheme and a timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Evrovo.Standard;
using Xunit;

namespace ralriNia.Tests
{
    // 001 through its public calls, against a small HTTP listener on 127.0.0.1.
    public class StandardApiTests
    {
        /// <summary>
        /// Property names are lowercase so they match the JSON keys "id" and "name" the server
        /// sends.
        /// </summary>
        public class Item { public int id { get; set; } public string name { get; set; } }

        // Serves one request with the given status, reason phrase, content type and body; hands back what was asked.
        static (string url, Task<string> request) Serve(int status, string reason, string contentType, string body, int delayMs = 0)
        {
            // Binding to port 0 lets the OS pick a free port; the port is read and the TcpListener
            // released so HttpListener can take it.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            var http = new HttpListener(); l.Stop();
            http.Prefixes.Add($"http://127.0.0.1:{port}/"); http.Start();
            var task = Task.Run(async () =>
            {
                var ctx = await http.GetContextAsync();
                // Records method, path with query, and the X-Test header joined by spaces, e.g.
                // "GET /api/items yes".
                var seen = ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + ctx.Request.Headers["X-Test"];
                if (delayMs > 0) await Task.Delay(delayMs);
                ctx.Response.StatusCode = status;
                if (reason != null) ctx.Response.StatusDescription = reason;
                ctx.Response.ContentType = contentType;
                var bytes = Encoding.UTF8.GetBytes(body);
                // Writing can throw when the client has already given up, as in the timeout test;
                // the error is swallowed so the listener is still stopped.
                try { ctx.Response.OutputStream.Write(bytes, 0, bytes.Length); ctx.Response.Close(); } catch { }
                http.Stop();
                return seen;
            });
            return ($"http://127.0.0.1:{port}/api/items", task);
        }

        [Fact]
        public async Task A2xxJsonReplyIsDeserializedAndHeadersAreSent()
        {
            var (url, request) = Serve(200, null, "application/json", "{\"id\":7,\"name\":\"card\"}");
            // X-Test is passed as an extra header, so its value shows up in what Serve recorded.
            var result = await new API().PerformAPICallAsync<object, Item>(HttpMethod.Get, url,
                new[] { new KeyValuePair<string, string>("X-Test", "yes") }, null);
            Assert.Equal(API.CallStatusType.Success, result.CallStatus);
            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            Assert.Equal(7, result.Result.id);
            Assert.Equal("card", result.Result.name);
            // Awaiting the server task confirms the request's method, path and header as the
            // server saw them.
            Assert.Equal("GET /api/items yes", await request);
        }

        [Fact]
        public async Task AValueTypeReplyIsDeserializedAndABrokenBodyFailsDeserialization()
        {
            var (url, _) = Serve(200, null, "application/json", "42");
            // int is a value type, so the NonClass variant is used; the anonymous object is sent
            // as the POST body.
            var number = await new API().PerformAPICallForNonClassAsync<object, int>(HttpMethod.Post, url, null, new { a = 1 });
            Assert.Equal(42, number.Result);

            (url, _) = Serve(200, null, "application/json", "{not json");
            // The 200 status alone is not enough: the test expects an unparsable body to be
            // reported as DeserializationFailed, with no result.
            var broken = await new API().PerformAPICallAsync<object, Item>(HttpMethod.Get, url, null, null);
            Assert.Equal(API.CallStatusType.DeserializationFailed, broken.CallStatus);
            Assert.Null(broken.Result);
        }

        [Theory]
        [InlineData("two_factor_code_required", true, false, false, false)]
        [InlineData("two_factor_code_invalid", false, true, false, false)]
        [InlineData("token_expired", false, false, true, false)]
        [InlineData("invalid_token", false, false, false, true)]
        [InlineData("something_else", false, false, false, false)]
        public async Task AProblemJsonTitleOrA401ReasonSetsItsFlag(string code, bool required, bool invalid, bool expired, bool invalidToken)
        {
            // Each code is tried two ways: as the title of a 400 problem+json body, and below as
            // the reason phrase of a 401.
            var (url, _) = Serve(400, null, "application/problem+json", "{\"title\":\"" + code + "\",\"detail\":\"d\"}");
            var problem = await new API().PerformAPICallAsync<object, Item>(HttpMethod.Get, url, null, null);
            (url, _) = Serve(401, code, "text/plain", "");
            var phrase = await new API().PerformAPICallAsync<object, Item>(HttpMethod.Get, url, null, null);

            foreach (var result in new[] { problem, phrase })
            {
                // A 400 or 401 still counts as a completed call; e.g. "token_expired" should set
                // only TokenExpired, and "something_else" sets no flag.
                Assert.Equal(API.CallStatusType.Success, result.CallStatus);
                Assert.Equal(required, result.TwoFactorRequired);
                Assert.Equal(invalid, result.TwoFactorInvalid);
                Assert.Equal(expired, result.TokenExpired);
                Assert.Equal(invalidToken, result.InvalidToken);
                Assert.Null(result.Result);
            }
            Assert.Equal(code, problem.Problem.title);
            Assert.Equal(HttpStatusCode.BadRequest, problem.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, phrase.StatusCode);
        }

        [Fact]
        public async Task AProblemJsonReplyWithABrokenBodyIsStillAResult()
        {
            var (url, _) = Serve(400, null, "application/problem+json", "{not json");
            var result = await new API().PerformAPICallAsync<object, Item>(HttpMethod.Get, url, null, null);
            // An unreadable problem body still yields Success with the real status; only Problem
            // stays null.
            Assert.Equal((API.CallStatusType.Success, HttpStatusCode.BadRequest), (result.CallStatus, result.StatusCode));
            Assert.Null(result.Problem);
        }

        [Fact]
        public async Task AUrlWithoutSchemeIsNotSentAndATimeoutIsReported()
        {
            var noScheme = await new API().PerformAPICallAsync<object, Item>(HttpMethod.Get, "127.0.0.1/api/items", null, null);
            Assert.Equal(API.CallStatusType.HostNotReachable, noScheme.CallStatus);

            var (url, _) = Serve(200, null, "application/json", "{}", delayMs: 3000);
            // The timeout of 1 must run out before the server's 3000 ms delay ends, so the call is
            // expected to report Timeout.
            var slow = await new API(timeOut: 1).PerformAPICallAsync<object, Item>(HttpMethod.Get, url, null, null);
            Assert.Equal(API.CallStatusType.Timeout, slow.CallStatus);
        }
    }
}
