using BestHTTP;
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Base class for all HTTP responses
/// </summary>
public class BaseResponse
{
    /// <summary>
    /// HTTPRequest from BestHTTP
    /// </summary>
    [JsonProperty("request")]
    public HTTPRequest Request;

    /// <summary>
    /// Response headers
    /// </summary>
    public Dictionary<string, List<string>> Headers { get; set; }

    /// <summary>
    /// Success marker from server
    /// </summary>
    [JsonProperty("success")]
    public bool IsSuccess;

    /// <summary>
    /// Additional status message
    /// </summary>
    [JsonProperty("message")]
    public string StatusMessage;

    /// <summary>
    /// Error field
    /// </summary>
    [JsonProperty("errors")]
    public ResponseError Error;
}
