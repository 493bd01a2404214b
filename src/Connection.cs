/*
 * Static HTTP layer built on BestHTTP. Call forwards to SendRequest, which appends the query
 * string, adds the JSON body and headers, and optionally attaches a callback that parses the reply
 * into T and picks the success or failure handler. Every sent request is kept in a static list
 * until HandleRequestComplete removes, clears and disposes it. The static constructor runs
 * Initialise before first use, setting the shared serializer options and disabling BestHTTP
 * caching.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;
using System.Text;
using Data.Responses;

public static class Connection
{
    /// <summary>
    /// Read by ParseResponse. Ignoring nulls leaves target fields at their defaults when the JSON
    /// holds null.
    /// </summary>
    private static JsonSerializerSettings serializerSettings;
    /// <summary>
    /// Requests that are in flight: each is added right after Send and removed in
    /// HandleRequestComplete.
    /// </summary>
    private static List<HTTPRequest> requests = new List<HTTPRequest>();

    private static string _token = "";
    
    static Connection()
    {
        Initialise();
    }

    public static void Initialise()
    {
        serializerSettings = new JsonSerializerSettings();
        serializerSettings.NullValueHandling = NullValueHandling.Ignore;

        HTTPManager.UseAlternateSSLDefaultValue = true;
        HTTPManager.IsCachingDisabled = true;
    }
    
    /// <summary>
    /// A non-empty responsePropertyName wraps the body under that key before deserializing (see
    /// ParseResponse). Without a handler the reply is never parsed, so requestFailureHandler only
    /// fires in the offline case.
    /// </summary>
    public static void Call<T>(string responsePropertyName, string url, object postData, Dictionary<string, object> query = null, Dictionary<string, string> headers = null, HTTPMethods method = HTTPMethods.Get, Action<T> handler = null, Action requestFailureHandler = null, bool showError = true, bool modifyPath = true)
        where T : BaseResponse
    {
        GetTokenAndSendRequest(responsePropertyName, url, postData, query, headers, method, handler, showError, modifyPath, requestFailureHandler);
    }
    
    private static void GetTokenAndSendRequest<T>(string responsePropertyName, string url, object postData, Dictionary<string, object> query, Dictionary<string, string> headers, HTTPMethods method, Action<T> handler, bool showError, bool modifyPath, Action requestFailureHandler = null)
        where T : BaseResponse
    {

        // The token is passed as null, so SendRequest adds no Authorization header on this path.
        SendRequest(null, responsePropertyName, url, postData, query, headers, method, handler, requestFailureHandler, showError, modifyPath);

    }
    
    private static void SendRequest<T>(string token, string responsePropertyName, string url, object postData, Dictionary<string, object> query = null, Dictionary<string, string> headers = null, HTTPMethods method = HTTPMethods.Get, Action<T> handler = null, Action requestFailureHandler = null, bool showError = true, bool modifyPath = true)
        where T : BaseResponse
    {
        // This check runs before any request object exists. The failure handler therefore fires
        // synchronously, and nothing is added to requests.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            requestFailureHandler?.Invoke();
            
            if (showError)
                ShowError();
            return;
        }

        if (query != null)
            url += (url.Contains("?") ? "&" : "?") + string.Join("&", query.Select(kvp =>
                Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(Convert.ToString(kvp.Value, CultureInfo.InvariantCulture))));

        var request = new HTTPRequest(new Uri(url), method);
        if (!string.IsNullOrEmpty(token))
            request.AddHeader("Authorization", "Token " + token);
        // Sets the body and Content-Type. The returned JSON text is only used for the log line.
        var requestBodyText = ProcessPostData(request, postData);
        Log.InfoColor($"[{DateTime.Now.ToString()}] CALLING SERVER {url} \nBODY: {requestBodyText}", nameof(Connection), Color.magenta);

        if (headers != null)
            foreach (var kvp in headers)
                request.AddHeader(kvp.Key, kvp.Value);

        if (handler != null)
        {
            // Declared null first so the lambda can refer to itself when it unsubscribes.
            OnRequestFinishedDelegate callback = null;

            callback = (req, resp) =>
            {
                // There are two levels of success: the transport status checked here, then the
                // payload's own IsSuccess flag after parsing.
                if (resp != null && resp.IsSuccess)
                {
                    req.Callback -= callback;

                    try
                    {
                        var parsedResponse = ParseResponse<T>(responsePropertyName, req, resp);

                        if (parsedResponse.IsSuccess)
                        {
                            // Copies the response headers onto the parsed object before the caller
                            // sees it.
                            parsedResponse.Headers = resp.Headers;
                            handler?.Invoke(parsedResponse);
                        }
                        else
                        {
                            requestFailureHandler?.Invoke();
                            
                            if (showError)
                                ShowError(parsedResponse.Error?.DisplayMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Error: {responsePropertyName}");
                        requestFailureHandler?.Invoke();
                        
                        if (showError)
                            ShowError();
                        // The caller is notified first, then the exception is rethrown into
                        // BestHTTP's callback dispatch.
                        throw;
                    }
                }
                else
                {
                    // Timeouts and connection errors leave resp null. A non-success status still
                    // carries a body, which is parsed on a best-effort basis as BaseResponse to
                    // get an error message. Parse exceptions are swallowed so the failure handler
                    // still runs.
                    BaseResponse errorResponse = null;

                    if (resp != null)
                    {
                        try
                        {
                            errorResponse = ParseResponse<BaseResponse>(responsePropertyName, req, resp);
                        }
                        catch (Exception exc)
                        {

                        }

                        Debug.LogError($"Status Code: {resp.StatusCode} {resp.DataAsText}");
                    }

                    Debug.LogError($"SOME_CONNECTION_FAIL{errorResponse == null}");
                    Debug.LogError($"CODE   {responsePropertyName}");
                    requestFailureHandler?.Invoke();
                    
                    if (showError)
                        ShowError(errorResponse == null ? string.Empty : errorResponse.Error?.DisplayMessage);
                }
            };

            request.Callback += callback;

        }

        // Added after the parsing callback, so it runs later in the delegate chain and disposes
        // the request only after the response has been read.
        request.Callback += HandleRequestComplete;

        // The connection must open within 10 s and the whole request must finish within 15 s. A
        // timeout ends in the failure branch.
        request.ConnectTimeout = TimeSpan.FromSeconds(10);
        request.Timeout = TimeSpan.FromSeconds(15);
        request.Send();
        requests.Add(request);
    }

    private static void ShowError(string message = null)
    {
        if (string.IsNullOrEmpty(message))
        {
        }
    }


    /// <summary>
    /// With null postData, no body or Content-Type is set, and null is returned, which logs as an
    /// empty body.
    /// </summary>
    private static string ProcessPostData(HTTPRequest request, object postData)
    {
        if (postData == null)
            return null;

        string json = JsonConvert.SerializeObject(postData);
        byte[] raw = Encoding.UTF8.GetBytes(json);
        request.RawData = raw;

        request.AddHeader("Content-Type", "application/json");

        return json;
    }
    
    /// <summary>
    /// Example of the wrapping: property "data" and body {"x":1} give "data":{"x":1} plus a closing
    /// brace. The text then starts with a quote, so a leading '{' is inserted, giving
    /// {"data":{"x":1}}. This lets T expose the payload as a named field.
    /// </summary>
    private static T ParseResponse<T>(string propertyName, HTTPRequest request, HTTPResponse response)
        where T : BaseResponse
    {
        string responseText = response?.DataAsText;
        if (!string.IsNullOrEmpty(propertyName))
        {
            string json = "\"" + propertyName + "\":";
            responseText = responseText.Insert(0, json);
            responseText += "}";
            if(responseText[0] != '{')
                responseText = responseText.Insert(0, "{");

        }

        T responseData = null;

        if(!string.IsNullOrEmpty(responseText))
            Log.InfoColor($"SERVER RESPONSE {{{request.Uri.AbsoluteUri}}} \n{responseText}", nameof(Connection), Color.magenta);
        
        // When response is null, no deserialization happens.
        if (response != null)
            responseData = JsonConvert.DeserializeObject<T>(responseText, serializerSettings);

        // Attaches the originating request to the parsed object.
        responseData.Request = request;


        return responseData;
    }

    /// <summary>
    /// Runs for every request, whether it succeeded or failed.
    /// </summary>
    private static void HandleRequestComplete(HTTPRequest request, HTTPResponse response)
    {
        // remove callback to dispose method, for prevent of its double calling
        request.Callback -= HandleRequestComplete;

        requests.Remove(request);
        request.Clear();
        request.Dispose();
    }
}
