/*
 * On container start, fetches the server's app version and compares it with the version stored in
 * the repository. If no local version is stored, the data is marked as a first launch and handed
 * to UpdateController. If the server is newer by major, minor or patch, it is marked
 * NewUpdateAvailable and handed over the same way. Otherwise LaunchController starts the installed
 * app. Responses with an empty version or fewer than two dots are ignored, so neither path runs.
 */
using System.Linq;
using Data.Responses;
using UnityEngine;
using Zenject;

namespace Controllers
{
    public class CheckingController : IInitializable
    {
        [Inject] private AppService _appService;
        [Inject] private Repository _repository;
        [Inject] private UpdateController _updateController;
        [Inject] private LaunchController _launchController;

        public void Initialize()
        {
            CheckAppVersion();
        }
        private void CheckAppVersion()
        {
            _appService.GetServerVersion(response =>
            {
                if (string.IsNullOrEmpty(response.Data.Version)) return;
                // Ensures GetNumbersFromVersion can index three parts; for example, "1.2" has one
                // dot and is dropped.
                if (response.Data.Version.Count(x => x.Equals('.')) < 2) return;
                if (string.IsNullOrEmpty(_repository.LauncherData.AppVersion))
                {
                    response.Data.FirstLaunch = true;
                    _updateController.Init(response.Data);
                    Log.InfoColor("Fresh install!", "CheckingController", Color.cyan);
                    return;
                }
                
                response.Data.CurrentVersion = _repository.LauncherData.AppVersion;

                GetNumbersFromVersion(response.Data.Version, out int serverBig, out int serverMedium,
                    out int serverLittle);
                GetNumbersFromVersion(_repository.LauncherData.AppVersion, out int deviceBig, out int deviceMedium,
                    out int deviceLittle);
                
                // The parts are compared in order. With device 1.9.0 and server 2.0.0 the update
                // is offered here. With device 2.0.0 and server 1.9.9, every check fails and the
                // app launches.
                if (deviceBig < serverBig)
                {
                    NewUpdateAvailable(ref response);
                    return;
                }

                if (deviceMedium < serverMedium && deviceBig == serverBig)
                {
                    NewUpdateAvailable(ref response);
                    return;
                }

                if (deviceLittle < serverLittle && deviceMedium == serverMedium && deviceBig == serverBig)
                {
                    NewUpdateAvailable(ref response);
                    return;
                }
                
                _launchController.Launch();
                Log.InfoColor("Everything up to date!", "CheckingController", Color.cyan);
            }, null);
        }
        
        private void GetNumbersFromVersion(string version, out int major, out int minor, out int patch)
        {
            var versionArray = version.Split('.');
            // Non-numeric parts become 0 instead of throwing; for example, "1.x.3" yields 1, 0, 3.
            int.TryParse(versionArray[0], out major);
            int.TryParse(versionArray[1], out minor);
            int.TryParse(versionArray[2], out patch);
        }
        private void NewUpdateAvailable(ref AppVersionResponse response)
        {
            response.Data.NewUpdateAvailable = true;
            _updateController.Init(response.Data);
            Log.InfoColor("New update available!", "CheckingController", Color.cyan);
        }
    }
}
