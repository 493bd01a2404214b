/*
 * Tests Connection.Call against a local HttpListener on port 5091, which records the last request,
 * its body and a request count, and answers with the status and body the test sets. Calls finish
 * through PlayerLoop frames, so each test pumps frames until its handler runs. The tests check
 * that the body goes out as JSON with the given headers and that error replies, failed statuses
 * and no network reach only the failure handler. They also check that a reply is logged nested
 * under the property name, and which message ResponseError shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConnectionTests : IDisposable
    {
        private const string Url = "http://localhost:5091/api/v1.0/items/";
        private readonly HttpListener _api = new HttpListener();
        private string _reply = "{\"success\":true}";
        private int _status = 200;
        private int _requests;
        private HttpListenerRequest _request;
        private string _body;

        /// <summary>A JSON API on this machine that records what reaches it and answers with _status and _reply.</summary>
        public ConnectionTests()
        {
            _api.Prefixes.Add("http://localhost:5091/");
            _api.Start();
            // The loop runs on a pool thread and serves one request at a time. It keeps only the
            // last request and body, which the tests read after the handler has fired.
            Task.Run(() =>
            {
                while (_api.IsListening)
                {
                    var context = _api.GetContext();
                    _requests++;
                    _request = context.Request;
                    // The whole body is kept as text so a test can compare the exact JSON that was
                    // sent.
                    _body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = _status;
                    // This header lets the first test check that response headers reach the
                    // response given to the handler.
                    context.Response.AddHeader("X-Reply", "yes");
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                        writer.Write(_reply);
                }
            });
        }

        private static void RunFramesUntil(Func<bool> done)
        {
            // Pumps at most 1000 frames with 5 ms pauses between them, so at least five seconds in
            // all, and stops early once done is true. It never fails by itself, so a timeout shows
            // up in the asserts after it.
            for (var frame = 0; frame < 1000 && !done(); frame++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void CallSendsBodyAndHeadersAndHandsOnTheResponse()
        {
            BaseResponse response = null;

            // The anonymous object is expected to go out as {"name":"app"} with a JSON content
            // type, and the dictionary entry as an x-api-key request header.
            Connection.Call<BaseResponse>(null, Url, new { name = "app" }, null, new Dictionary<string, string> { { "x-api-key", "key" } },
                HTTPMethods.Post, handler: r => response = r);
            RunFramesUntil(() => response != null);

            Assert.Equal("POST", _request.HttpMethod);
            Assert.Equal("{\"name\":\"app\"}", _body);
            Assert.Equal("application/json", _request.ContentType);
            Assert.Equal("key", _request.Headers["x-api-key"]);
            Assert.True(response.IsSuccess);
            Assert.Equal("yes", response.Headers["X-Reply"][0]);
        }

        [Theory]
        [InlineData(200, "{\"success\":false,\"errors\":{\"error_message\":\"No release\"}}", true)]
        [InlineData(200, "{\"success\":false}", true)]
        [InlineData(500, "{}", true)]
        [InlineData(200, "{\"success\":true}", false)]
        public void FailuresReachTheFailureHandler(int status, string reply, bool network)
        {
            (_status, _reply) = (status, reply);
            // NotReachable models having no network. In that case the call must never reach the
            // listener, which is why the last case expects zero requests even though its reply
            // would be a success.
            Application.internetReachability = network ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            var handled = false;
            var failed = 0;

            try
            {
                // The handler must run in none of these cases: a false success flag with or
                // without errors, a 500 status, or no network.
                Connection.Call<BaseResponse>(null, Url, null, handler: r => handled = true, requestFailureHandler: () => failed++);
                RunFramesUntil(() => failed > 0);
                // The extra wait after the first failure gives a second failure or a late handler
                // call time to appear, so the asserts below prove each happens only once or not at
                // all.
                Thread.Sleep(200);
            }
            finally
            {
                // Reachability is a static setting shared by every test, so it is restored even
                // when the call throws.
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }

            Assert.Equal(1, failed);
            Assert.False(handled);
            Assert.Equal(network ? 1 : 0, _requests);
        }

        [Fact]
        public void ResponseIsWrappedUnderThePropertyName()
        {
            // The reply is a JSON array with no success field, and the log must show it nested
            // under "items", the name passed as the first argument. The test waits for the failure
            // handler.
            _reply = "[1,2]";
            var failed = false;

            var log = DataTests.CaptureConsole(() =>
            {
                Connection.Call<BaseResponse>("items", Url, null, handler: r => { }, requestFailureHandler: () => failed = true, showError: false);
                RunFramesUntil(() => failed);
            });

            Assert.Contains("\n{\"items\":[1,2]}", log);
        }

        [Theory]
        [InlineData("[{\"error_field\":\"version\",\"error_message\":\"Field message\"}]", "Field message")]
        [InlineData("[]", "General message")]
        public void DisplayMessagePrefersTheFirstFieldsMessage(string fields, string shown)
        {
            // DisplayMessage takes the first entry of fields when there is one and falls back to
            // error_message when fields is empty, as the two cases show.
            var error = JsonConvert.DeserializeObject<ResponseError>("{\"error_message\":\"General message\",\"fields\":" + fields + "}");

            Assert.Equal(shown, error.DisplayMessage);
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own listener on the
        /// same fixed port. That is why these tests must not overlap.
        /// </summary>
        public void Dispose() => _api.Stop();
    }
}
