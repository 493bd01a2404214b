/*
 * Drives the update screen. Init takes the checked VersionData, builds the download URL and
 * install folder, fills both views, shows the update view for a first launch or a new version, and
 * reads the archive size from response headers. The update command downloads the zip in a
 * coroutine. ProcessData writes it to a temp folder, unzips it on a background thread, moves the
 * app bundle into the install folder and runs chmod on it. It then saves the new version and sets
 * _updated, after which update and show commands launch the app instead.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using BestHTTP;
using Data.Models;
using UniRx;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using HttpRequest = BestHTTP.HTTPRequest;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;

namespace Controllers
{
    public class UpdateController : IDisposable
    {
        private readonly Views.MainView _mainView;
        private readonly Views.UpdateView _updateView;
        
        [Inject] private Repository _repository;
        [Inject] private LaunchController _launchController;

        /// <summary>
        /// Handed to MainView in Init; executing it launches the app after a finished update and
        /// otherwise reopens the update view.
        /// </summary>
        private ReactiveCommand _showUpdateViewCommand;

        private HttpRequest _request;
        private HttpRequest _sizeRequest;
        private string _downloadURL;
        private string _path;

        private VersionData _versionData;

        /// <summary>
        /// Set only at the end of a successful unzip.
        /// </summary>
        private bool _updated;
        /// <summary>
        /// Progress buffer that lzip.decompress_File writes into while extracting.
        /// </summary>
        private readonly int[] progress = new int[1];
        private ulong[] progress2 = new ulong[1];

        public UpdateController(Views.MainView mainView, Views.UpdateView updateView)
        {
            _mainView = mainView;
            _updateView = updateView;
            _showUpdateViewCommand = new ReactiveCommand();

            _showUpdateViewCommand.Subscribe(_ =>
            {
                if (_updated)
                {
                    _launchController.Launch();
                    return;
                }
                
                _updateView.Show();
            });

            // Skip(1) ignores the value replayed on subscribe. The main view is disabled while the
            // update view is visible and enabled again when it hides.
            _updateView.Visible.Skip(1).Subscribe(b =>
            {
                _mainView.SetInteractable(!b);
            });

            _updateView.UpdateCommand.Subscribe(_ => { Update(); });

            // Aborting ends the Download loop in the Aborted state, which is logged but does not
            // show the failure screen.
            _updateView.CancelCommand.Subscribe(_ => { _request.Abort(); });

            _updateView.LaunchCommand.Subscribe(_ => { _launchController.Launch(); });
        }

        /// <summary>
        /// Called by CheckingController. InitPaths must run before GetDownloadableSize because the
        /// size request uses _downloadURL.
        /// </summary>
        public void Init(VersionData data)
        {
            _versionData = data;
            InitPaths();
            _mainView.Initialize(data, _showUpdateViewCommand);
            _updateView.Init(data);

            if (data.FirstLaunch || data.NewUpdateAvailable)
            {
                _updateView.Show();
            }
                
            GetDownloadableSize();
        }

        private void Update()
        {
            if (_updated)
            {
                _launchController.Launch();
                return;
            }
            
            // Started through MainThreadDispatcher because this plain class has no StartCoroutine
            // of its own.
            MainThreadDispatcher.StartCoroutine(Download());
        }
        private void InitPaths()
        {
            // The archive path contains the server version, so each release is fetched from its
            // own folder.
            _downloadURL =
                $"https://content.example/static/app_files/versions/{_versionData.Version}/StandaloneOSX/DalmeVanMacOS.zip";
            _path = Helpers.PersistentDataPath + $"/DalmeVan_APP/";

            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        /// <summary>
        /// The install folder is emptied before extraction. The version is saved only after the
        /// move and chmod complete, so an interruption keeps the old stored version and the next
        /// check still sees an update.
        /// </summary>
        private void ProcessData(byte[] data)
        {
            _mainView.SetLoadingActive(true);
            Log.Info("data processing");
            // The CreateDirectory call that follows makes sure the folder exists, whatever the
            // delete helper left.
            Helpers.DeleteFilesFromFolder(_path);
            Directory.CreateDirectory(_path);
            
            string tempPath = Path.Combine(Helpers.DataPath, "TempProccessFolder");
            if(!Directory.Exists(tempPath)) {
                Directory.CreateDirectory(tempPath);
            }
            string zipPath = Path.Combine(tempPath, "DalmeVan.zip");
            File.WriteAllBytes(zipPath, data);
            
            // Decompression runs off the main thread so the UI keeps drawing. ObserveOnMainThread
            // brings the continuation back to Unity's main thread for the file moves and view
            // calls.
            Observable.Start(() => {
                    lzip.decompress_File(zipPath, tempPath, progress, null, null, null);
                })
                .ObserveOnMainThread()
                .Subscribe(_ => {
                    string name = "DalmeVan.app";
                    // Directory.Move throws an IOException if the destination already exists, so
                    // this depends on _path having been cleared at the start.
                    Directory.Move(Path.Combine(tempPath, name), Path.Combine(_path, name));

                    Helpers.DeleteFile(zipPath);
                    Helpers.DeleteFilesFromFolder(tempPath);

                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath);
                    }

                    FixMacOSApp(Path.Combine(_path, "DalmeVan.app"));
                    Log.Info("Unzip finished - " + _path);
                    _repository.LauncherData.AppVersion = _versionData.Version;
                    _repository.Save();
                    _mainView.SetLoadingActive(false);
                    _updateView.ShowSuccess();
                    _updated = true;
                });
        }

        private void ClearOldVersionCaches()
        {
            if (Directory.Exists(Helpers.PersistentDataPath + $"/RepoFiles"))
            {
                Helpers.DeleteFilesFromFolder(Helpers.PersistentDataPath + $"/RepoFiles");
                Directory.Delete(Helpers.PersistentDataPath + $"/RepoFiles");
            }

            if (Directory.Exists(Helpers.PersistentDataPath + $"/Cookies"))
            {
                Helpers.DeleteFilesFromFolder(Helpers.PersistentDataPath + $"/Cookies");
                Directory.Delete(Helpers.PersistentDataPath + $"/Cookies");
            }

            if (Directory.Exists(Helpers.PersistentDataPath + $"/com.unity.addressables"))
            {
                Helpers.DeleteFilesFromFolder(Helpers.PersistentDataPath + $"/com.unity.addressables");
                Directory.Delete(Helpers.PersistentDataPath + $"/com.unity.addressables");
            }

            if (Directory.Exists(_path))
            {
                Helpers.DeleteFilesFromFolder(_path);
                Directory.Delete(_path);
            }
        }
        
        /// <summary>
        /// Polls the request every 0.1 seconds until it reaches Finished or any later terminal
        /// state. Any unsuccessful outcome except an abort shows the failure screen, and the
        /// specific state is logged. Only a successful Finished response reaches ProcessData, with
        /// the whole archive held in memory.
        /// </summary>
        private IEnumerator Download()
        {
            _request = new HttpRequest(new Uri(_downloadURL));
            // Exceeding this limit ends in the TimedOut case below.
            _request.Timeout = TimeSpan.FromHours(12);
            _request.OnDownloadProgress += OnDownloadProgress;
            _request.DisableCache = true;
            _request.Send();
            Log.Info("download starting - " + _downloadURL);
            
            while (_request.State < HTTPRequestStates.Finished)
            {
                yield return new WaitForSeconds(0.1f);
            }
            
            if (_request.State != HTTPRequestStates.Finished || !_request.Response.IsSuccess)
            {
                if (_request.State != HTTPRequestStates.Aborted)
                {
                    _updateView.ShowFail();
                }
            }
            
            switch (_request.State)
            {
                case HTTPRequestStates.Finished:
                {
                    if (_request.Response.IsSuccess)
                    {
                        ProcessData(_request.Response.Data);
                    }
                    else
                    {
                        Log.InfoColor(
                            $"Request finished Successfully, but the server sent an error. Status Code: {_request.Response.StatusCode}-{_request.Response.Message} Message: {_request.Response.DataAsText}",
                            "UpdateController", Color.red);
                    }

                    break;
                }
                case HTTPRequestStates.Error:
                {
                    Log.InfoColor(
                        "Request Finished with Error! " + (_request.Exception != null
                                                               ? _request.Exception.Message + "\n" +
                                                                 _request.Exception.StackTrace
                                                               : "No Exception"), "UpdateController", Color.red);
                    break;
                }
                case HTTPRequestStates.Aborted:
                {
                    Log.InfoColor("Request Aborted!", "UpdateController", Color.red);
                    break;
                }
                case HTTPRequestStates.ConnectionTimedOut:
                {
                    Log.InfoColor("Connection Timed Out!", "UpdateController", Color.red);
                    break;
                }
                case HTTPRequestStates.TimedOut:
                {
                    Log.InfoColor("Processing the request Timed Out!", "UpdateController", Color.red);
                    break;
                }
            }
        }
        
        private void OnDownloadProgress(HttpRequest originalrequest, long downloaded, long downloadlength)
        {
            // The float cast avoids integer division; for example, 50 MB of 200 MB gives 0.25
            // instead of 0.
            float progress = (float) downloaded / downloadlength;
            _updateView.SetProgress(progress);
        }

        /// <summary>
        /// Requests the archive only to read its size: the Content-Range length if present,
        /// otherwise Content-Length, otherwise 0. It aborts once headers arrive so the body is not
        /// downloaded, and shows whole megabytes; for example, 157,286,400 bytes gives 150.
        /// </summary>
        private void GetDownloadableSize()
        {
            HttpRequest request = _sizeRequest = new HttpRequest(new Uri(_downloadURL));
            request.OnHeadersReceived += (httpRequest, response) =>
            {
                var range = response.GetRange();
                long downloadableSize = 0;
            
                if (range != null) {
                    downloadableSize = range.ContentLength;
                }
                else
                {
                    var sizeString = response.GetFirstHeaderValue("content-length");
                    if (sizeString != null) {
                        long size = 0;
                        if (long.TryParse(sizeString, out size))
                            downloadableSize = size;
                    }
                }
            
                _updateView.SetAppSize((int)(downloadableSize / 1024 / 1024));
                request.Abort();
                
            };
            request.Send();
        }
        
        /// <summary>
        /// Makes the extracted bundle readable and executable. chmod -R first covers the whole
        /// bundle, then ProcessDirectory visits the files inside when the path is a directory.
        /// </summary>
        private void FixMacOSApp(string path)
        {
            ProcessApp(path);
            Log.Info("FixMacOSApp");
            if (File.Exists(path))
            {
                ProcessApp(path);
            }
            else if (Directory.Exists(path))
            {
                ProcessDirectory(path);
            }
            else
            {
                Log.Info("is not a valid file or directory." + path);
            }
        }

        /// <summary>
        /// Recurses through every subfolder and runs chmod on files that have no extension, a .app
        /// extension, or a parent folder named MacOS. For /x/Contents/MacOS/bin, partialPath is
        /// /x/Contents/MacOS/, and the distance from the last "MacOS" to its end is 6.
        /// </summary>
        private void ProcessDirectory(string targetDirectory)
        {
            string[] fileEntries = Directory.GetFiles(targetDirectory);
            foreach (string fileName in fileEntries)
            {
                string partialPath = fileName.Substring(0,fileName.LastIndexOf(Path.GetFileName(fileName)));
                int subStringLength = partialPath.Length - partialPath.LastIndexOf("MacOS");

                if (string.IsNullOrEmpty(Path.GetExtension(fileName)) || Path.GetExtension(fileName).Equals(".app") || subStringLength == 6)
                {
                    ProcessApp(fileName);
                }
            }
            
            string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
            {
                ProcessDirectory(subdirectory);
            }
        }
        
        private void ProcessApp(string path) 
        {
            // Grants everyone read and execute permission on the path and, for a directory, on all
            // its contents. Inner double quotes are escaped so the path stays a single argument.
            var install = new ProcessStartInfo
            {
                FileName = "chmod",
                Arguments = $"-R a+xr \"{path.Replace("\"", "\\\"")}\"",
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = false,
            };

            // Waited for, so the app is executable before the success screen offers "Launch".
            using (var chmod = Process.Start(install))
            {
                // Draining stderr before WaitForExit keeps chmod from blocking on a full
                // redirected pipe.
                chmod.StandardError.ReadToEnd();
                chmod.WaitForExit();
            }
        }

        /// <summary>
        /// Runs when the container disposes this singleton, since BindInterfacesAndSelfTo also
        /// binds IDisposable; it aborts, then disposes, both requests.
        /// </summary>
        public void Dispose()
        {
            _request?.Abort();
            _sizeRequest?.Abort();
            _request?.Dispose();
            _sizeRequest?.Dispose();
        }
    }
}
