/*
 * Launcher state persisted by Repository; it holds a stored app version.
 */
namespace Data.Models
{
    public class LauncherData
    {
        public string AppVersion;
    }
}
