/*
 * Holds the server's version response, read by Newtonsoft from snake_case keys. The three
 * NonSerialized fields are filled in by CheckingController, not by JSON.
 */
using Newtonsoft.Json;

namespace Data.Models
{
    public class VersionData
    {
        [JsonProperty("version")] public string Version;
        [JsonProperty("force_update")] public bool ForceUpdate;
        [JsonProperty("message")] public string Message;
        [JsonProperty("release_notes")] public string ReleaseNotes;
        [System.NonSerialized] public bool FirstLaunch;
        [System.NonSerialized] public bool NewUpdateAvailable;
        [System.NonSerialized] public string CurrentVersion;
    }
}
