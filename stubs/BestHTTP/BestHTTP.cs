// Replacement for BestHTTP, written from Connection and UpdateController, over System.Net.Http: requests run
// off the main thread and their events reach the caller on the engine's main thread during a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnHeadersReceivedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public static class HTTPManager
    {
        /// <summary>With it set, TLS accepts any server certificate, as BestHTTP's own TLS does when no verifier is given.</summary>
        public static bool UseAlternateSSLDefaultValue { get; set; }
        /// <summary>
        /// Nothing in this stub reads this flag and nothing is cached here; in BestHTTP, setting it
        /// turns the response cache off.
        /// </summary>
        public static bool IsCachingDisabled { get; set; }
    }

    public class HTTPRange
    {
        public long FirstBytePos, LastBytePos, ContentLength;
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public byte[] Data { get; internal set; }
        public string DataAsText => Data == null ? null : System.Text.Encoding.UTF8.GetString(Data);
        public Dictionary<string, List<string>> Headers { get; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public string GetFirstHeaderValue(string name) => Headers.TryGetValue(name, out var values) ? values.FirstOrDefault() : null;

        /// <summary>The Content-Range header ("bytes first-last/length"), else null.</summary>
        public HTTPRange GetRange()
        {
            var value = GetFirstHeaderValue("content-range");
            if (value == null) return null;
            var parts = value.Replace("bytes", "").Trim().Split('-', '/');
            return new HTTPRange
            {
                FirstBytePos = long.Parse(parts[0]),
                LastBytePos = long.Parse(parts[1]),
                ContentLength = parts[2] == "*" ? -1 : long.Parse(parts[2])
            };
        }
    }

    public class HTTPRequest : IDisposable
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();

        public OnRequestFinishedDelegate Callback;
        public OnHeadersReceivedDelegate OnHeadersReceived;
        public OnDownloadProgressDelegate OnDownloadProgress;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType)
        {
            Uri = uri;
            MethodType = methodType;
        }

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public byte[] RawData { get; set; }
        public bool DisableCache { get; set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public void AddHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            // Each request starts at once on the thread pool, whereas BestHTTP queues requests and
            // caps connections per server by HTTPManager.MaxConnectionPerServer.
            Task.Run(Process);
            return this;
        }

        public void Abort()
        {
            if (State >= HTTPRequestStates.Finished) return;
            State = HTTPRequestStates.Aborted;
            _abort.Cancel();
        }

        public void Clear()
        {
            _headers.Clear();
            RawData = null;
        }

        public void Dispose() => _abort.Dispose();

        private async Task Process()
        {
            using var timeout = new CancellationTokenSource(Timeout);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(_abort.Token, timeout.Token);
            var token = linked.Token;
            var handler = new SocketsHttpHandler { ConnectTimeout = ConnectTimeout, UseCookies = false };
            if (HTTPManager.UseAlternateSSLDefaultValue)
                handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            var response = new HTTPResponse();
            try
            {
                using (var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
                using (var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri))
                {
                    if (RawData != null) message.Content = new ByteArrayContent(RawData);
                    foreach (var header in _headers)
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    if (DisableCache) message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");

                    using (var reply = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        response.StatusCode = (int)reply.StatusCode;
                        response.Message = reply.ReasonPhrase;
                        foreach (var header in reply.Headers.Concat(reply.Content.Headers))
                            response.Headers[header.Key] = header.Value.ToList();
                        if (OnHeadersReceived != null)
                        {
                            var delivered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                            PlayerLoop.Post(() =>
                            {
                                OnHeadersReceived?.Invoke(this, response);
                                delivered.SetResult(true);
                            });
                            await delivered.Task.WaitAsync(token);
                        }

                        var length = reply.Content.Headers.ContentLength ?? -1;
                        var body = new MemoryStream();
                        using (var stream = await reply.Content.ReadAsStreamAsync(token))
                        {
                            var buffer = new byte[64 * 1024];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                body.Write(buffer, 0, read);
                                var downloaded = body.Length;
                                PlayerLoop.Post(() => OnDownloadProgress?.Invoke(this, downloaded, length < 0 ? downloaded : length));
                            }
                        }
                        response.Data = body.ToArray();
                    }
                }
                PlayerLoop.Post(() => Finish(HTTPRequestStates.Finished, response, null));
            }
            catch (Exception e)
            {
                var state = _abort.IsCancellationRequested ? HTTPRequestStates.Aborted
                    : timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                    : e is TaskCanceledException || e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut
                    : HTTPRequestStates.Error;
                PlayerLoop.Post(() => Finish(state, null, state == HTTPRequestStates.Error ? e : null));
            }
        }

        private void Finish(HTTPRequestStates state, HTTPResponse response, Exception exception)
        {
            if (State == HTTPRequestStates.Aborted)
                response = null;
            else
                State = state;
            Response = response;
            Exception = exception;
            Callback?.Invoke(this, response);
        }
    }
}
