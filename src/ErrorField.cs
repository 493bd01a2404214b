using Newtonsoft.Json;

/// <summary>
/// One field-level error as sent by the server, naming the field and its message.
/// </summary>
public class ErrorField
{
    /// <summary>
    /// Error field
    /// </summary>
    [JsonProperty("error_field")]
    public string Field;

    /// <summary>
    /// Error message for field
    /// </summary>
    [JsonProperty("error_message")]
    public string Message;
}
