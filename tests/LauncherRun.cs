/*
 * Builds an end-to-end run. It holds a temporary root with a releases folder and the launcher's
 * data folder, a server started by Server.Program over the releases, and the player run as a
 * separate dotnet process with XDG_CONFIG_HOME pointed at the root. Tests chain Release, Stored,
 * Serve and then Play last, so everything exists before the player starts. The player's output
 * lines are collected on a reader thread, and Screen and the Wait methods read copies of them
 * while Click writes button names to its input. The assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A releases folder and a data folder of its own, the server stand-in on them, and the player run as a
    /// user runs it: buttons typed on its input, the screen read from its output.
    /// </summary>
    public sealed class LauncherRun : IDisposable
    {
        /// <summary>
        /// Each run has its own root, so releases and data never carry over between tests, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("launcher").FullName;
        private readonly List<string> _output = new List<string>();
        private WebApplication _server;
        private Process _player;

        public string Releases => Path.Combine(_root, "releases");
        /// <summary>
        /// Follows Unity's persistent data layout under XDG_CONFIG_HOME, first unity3d, then
        /// company, then product, which is why Play points that variable at the root.
        /// </summary>
        public string Installed => Path.Combine(_root, "unity3d", "DalmeVan", "Launcher");
        /// <summary>
        /// The launcher's stored JSON holding the installed version. Stored writes it, and the
        /// update test reads it back.
        /// </summary>
        public string StoredData => Path.Combine(Installed, "RepoFiles", "G22sLLLaaa3dDaasdasds132sat12fa.dat");
        public string App => Path.Combine(Installed, "DalmeVan_APP", "DalmeVan.app");

        /// <summary>A release whose app is a script that says it started, padded with that many random bytes.</summary>
        public LauncherRun Release(string version, bool forceUpdate = false, string notes = "Notes", int padding = 0, bool app = true)
        {
            // release.json uses the server's snake_case fields. The message later appears as
            // "Message <version>" on the panel, and the notes as the What's new text.
            Directory.CreateDirectory(Path.Combine(Releases, version));
            File.WriteAllText(Path.Combine(Releases, version, "release.json"),
                Newtonsoft.Json.JsonConvert.SerializeObject(new { force_update = forceUpdate, message = "Message " + version, release_notes = notes }));
            // With app false the download fails until AddApp is called.
            if (app)
                AddApp(version, padding);
            return this;
        }

        public void AddApp(string version, int padding = 0)
        {
            var folder = Path.Combine(Releases, version, "StandaloneOSX", "DalmeVanMacOS");
            Directory.CreateDirectory(folder);
            var random = new byte[padding];
            // The fixed seed of 1 gives the same bytes every run, and the padding sets the size: 3
            // MiB of padding is shown as 3MB on the panel.
            new Random(1).NextBytes(random);
            using var app = File.Create(Path.Combine(folder, "DalmeVan.app"));
            // The script prints "DalmeVan app <version> started", the line tests wait for to learn
            // which version was launched.
            app.Write(System.Text.Encoding.ASCII.GetBytes($"#!/bin/sh\necho \"DalmeVan app {version} started\"\nexit 0\n"));
            app.Write(random);
        }

        /// <summary>An earlier install: its version stored and its app in the data folder.</summary>
        public LauncherRun Stored(string version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoredData));
            Directory.CreateDirectory(Path.GetDirectoryName(App));
            File.WriteAllText(StoredData, "{\"AppVersion\":\"" + version + "\"}");
            File.WriteAllText(App, $"#!/bin/sh\necho \"DalmeVan app {version} started\"\n");
            // Making the stored app user-executable lets the launcher run it when no update is
            // needed.
            File.SetUnixFileMode(App, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return this;
        }

        public LauncherRun Serve(string versionToken = null)
        {
            Directory.CreateDirectory(Releases);
            string config = null;
            // With a token, the server config beside the test binaries is copied with
            // local-version-key replaced, so the server expects another version key.
            if (versionToken != null)
            {
                config = Path.Combine(_root, "ServerConfig.json");
                File.WriteAllText(config, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerConfig.json"))
                    .Replace("local-version-key", versionToken));
            }
            _server = Server.Program.Start(Releases, config);
            return this;
        }

        public LauncherRun Play()
        {
            // Redirecting the standard streams requires UseShellExecute to be false.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["XDG_CONFIG_HOME"] = _root;
            _player = Process.Start(start);
            // Lines arrive on another thread, so adds are locked and readers take copies through
            // Lines. A null Data marks the end of the stream and is skipped.
            _player.OutputDataReceived += (sender, line) =>
            {
                if (line.Data != null)
                    lock (_output) _output.Add(line.Data);
            };
            _player.BeginOutputReadLine();
            return this;
        }

        /// <summary>
        /// Each button name goes on its own line, so Click("GreenButton", "CloseButton") writes
        /// "GreenButton\nCloseButton\n" in a single write.
        /// </summary>
        public void Click(params string[] buttons) => _player.StandardInput.Write(string.Join("\n", buttons) + "\n");

        /// <summary>Waits until a line of the output contains the text.</summary>
        public void WaitForLine(string text) => Wait(() => Lines().Any(l => l.Contains(text)), text);

        /// <summary>Waits until the screen shows every one of the lines, and returns it.</summary>
        public string WaitForScreen(params string[] shown)
        {
            // A screen line must equal each expected text exactly. So "button Minimize \"_\"" does
            // not match the line that ends in " (disabled)".
            Wait(() => shown.All(Screen().Split('\n').Contains), string.Join(", ", shown));
            return Screen();
        }

        /// <summary>The screen as the player last printed it.</summary>
        public string Screen()
        {
            var lines = Lines();
            // The screen is the block after the last "-- screen --" marker, cut at the first line
            // that does not start with window:, button, text or size. Before any marker, start is
            // -1 and the result is empty.
            var start = lines.FindLastIndex(l => l == "-- screen --");
            var shown = lines.Skip(start + 1).TakeWhile(l => new[] { "window:", "button ", "text ", "size " }.Any(l.StartsWith));
            return start < 0 ? "" : string.Join("\n", shown);
        }

        /// <summary>Every screen the player printed, in order.</summary>
        public List<string> Screens() =>
            string.Join("\n", Lines()).Split("-- screen --").Skip(1).ToList();

        public List<string> Lines()
        {
            lock (_output) return _output.ToList();
        }

        /// <summary>
        /// Waits up to 20 seconds and counts only exit code 0 as quitting.
        /// </summary>
        public bool Quits() => _player.WaitForExit(20000) && _player.ExitCode == 0;

        private void Wait(Func<bool> done, string what)
        {
            // Polls every 20 ms and fails the test after 30 seconds, putting the last 60 output
            // lines in the message.
            for (var waited = 0; !done(); waited += 20)
            {
                Assert.True(waited < 30000, $"Timed out waiting for {what}. Output:\n{string.Join("\n", Lines().TakeLast(60))}");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Kill(true) also ends processes the player started, such as a launched app. After
            // that the server is stopped and disposed, and the root is deleted.
            if (_player != null && !_player.HasExited)
                _player.Kill(true);
            _player?.WaitForExit();
            _server?.StopAsync().Wait();
            _server?.DisposeAsync().AsTask().Wait();
            Directory.Delete(_root, true);
        }
    }
}
