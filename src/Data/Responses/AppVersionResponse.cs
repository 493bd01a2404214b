/*
 * Version reply whose JSON "data" object deserializes into VersionData.
 */
using Data.Models;
using Newtonsoft.Json;

namespace Data.Responses
{
    public class AppVersionResponse : BaseResponse
    {
        [JsonProperty("data")] public VersionData Data;
    } 
}
