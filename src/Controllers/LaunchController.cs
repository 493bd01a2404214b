/*
 * Starts the installed app bundle from the persistent data folder with Process.Start, then asks
 * Unity to quit the launcher.
 */
using UnityEngine;

namespace Controllers
{
    public class LaunchController
    {
        public void Launch()
        {
            string finalPath = Helpers.PersistentDataPath + $"/DalmeVan_APP/DalmeVan.app";
            Log.InfoColor("path - " + finalPath, "LaunchController", Color.green);
            System.Diagnostics.Process.Start(finalPath);
            QuitLauncher();
        }
        
        public void QuitLauncher()
        {
            Application.Quit();
        }
    }
}
