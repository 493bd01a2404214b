using Newtonsoft.Json;

/// <summary>
/// Response error
/// </summary>
public class ResponseError
{
    /// <summary>
    /// Error code
    /// </summary>
    [JsonProperty("error_code")]
    public string Code;
    /// <summary>
    /// Error message
    /// </summary>
    [JsonProperty("error_message")]
    public string Message;
    /// <summary>
    /// Message translation key
    /// </summary>
    [JsonProperty("translation_key")]
    public string TranslationKey;

    /// <summary>
    /// Fields involved in the error
    /// </summary>
    [JsonProperty("fields")]
    public ErrorField[] Fields;

    /// <summary>
    /// Gets message for display to user
    /// </summary>
    public string DisplayMessage
    {
        // Prefers the first field's message over the general one; falls back to Message when
        // Fields is null or empty, and may itself be null.
        get { return Fields == null || Fields.Length == 0 ? Message : Fields[0].Message; }
    }
}
