/*
 * End-to-end tests of the launcher, each building a LauncherRun, waiting for screens the player
 * prints and clicking buttons by name. They cover a first install downloading by itself and the
 * stored version choosing between the update panel and launching. They also cover failed checks,
 * the panel's contents, download, abort, retry and cancel, launching from each button, the What's
 * new view resizing the panel, and the window toolbar. Screen lines are matched exactly, so the
 * constants are whole lines as the player prints them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>The launcher's jobs, run from the player as a user runs it.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Each constant is a whole screen line made of type, name and caption, and WaitForScreen
        /// compares it exactly.
        /// </summary>
        private const string UpdateButton = "button GreenButton \"Update\"";
        private const string SkipButton = "button GrayButton \"Skip\"";
        private const string Installed = "text Message: The update is installed.";

        [Fact]
        public void FreshInstallOpensThePanelAndDownloadsByItself()
        {
            // With no stored version, the panel opens and downloads 1.0.1 without a click, ending
            // with the installed message and a Launch button.
            using var run = new LauncherRun().Release("1.0.1").Serve().Play();

            run.WaitForScreen(Installed, "button GreenButton \"Launch\"", "text AppVersion: v1.0.1");
        }

        [Theory]
        [InlineData("0.9.9", "1.0.0", true)]
        [InlineData("1.0.9", "1.1.0", true)]
        [InlineData("1.0.0", "1.0.1", true)]
        [InlineData("1.0.10", "1.0.9", false)]
        public void StoredVersionDecidesBetweenUpdateAndLaunch(string stored, string server, bool update)
        {
            // Versions compare part by part as numbers, not as text. So 0.9.9 against 1.0.0 and
            // 1.0.9 against 1.1.0 offer an update, while a stored 1.0.10 is newer than 1.0.9 on
            // the server, so the stored app starts and the launcher quits.
            using var run = new LauncherRun().Release(server).Stored(stored).Serve().Play();

            if (update)
                run.WaitForScreen(UpdateButton, SkipButton);
            else
            {
                run.WaitForLine($"DalmeVan app {stored} started");
                Assert.True(run.Quits());
            }
        }

        [Theory]
        [InlineData(null, null, false, "SOME_CONNECTION_FAIL")]
        [InlineData("1.0.1", "another-key", true, "SOME_CONNECTION_FAIL")]
        [InlineData(null, null, true, "SERVER RESPONSE")]
        [InlineData("1.2", null, true, "SERVER RESPONSE")]
        public void FailedCheckStaysSilent(string release, string serverToken, bool serve, string checkEnded)
        {
            // With no server, or a server expecting another version key, the check ends in
            // SOME_CONNECTION_FAIL. A server with no release, or with a release versioned 1.2,
            // ends in SERVER RESPONSE. Either way only the loading text stays, with no green
            // button.
            using var run = new LauncherRun();
            if (release != null)
                run.Release(release);
            if (serve)
                run.Serve(serverToken);
            run.Play().WaitForLine(checkEnded);
            // The pause gives a late screen change time to appear before the screen is checked.
            Thread.Sleep(500);

            Assert.Contains("text LoadingText: Loading...", run.Screen());
            Assert.DoesNotContain("GreenButton", run.Screen());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdatePanelShowsTheRelease(bool forceUpdate)
        {
            // 3 MiB of padding plus the short script is shown as 3MB, and Skip appears only when
            // the release is not forced.
            using var run = new LauncherRun().Release("1.0.1", forceUpdate, padding: 3 * 1024 * 1024).Stored("1.0.0").Serve().Play();

            var screen = run.WaitForScreen("text AppSize: 3MB", UpdateButton, "text Version: v1.0.1",
                "text WhatNewText: Message 1.0.1 A new version is available. What's new?", "button AppButton \"Launch\" (disabled)");
            Assert.Equal(!forceUpdate, screen.Contains(SkipButton));
        }

        [Fact]
        public void UpdateDownloadsAndInstallsTheApp()
        {
            using var run = new LauncherRun().Release("1.0.1").Stored("1.0.0").Serve().Play();
            run.WaitForScreen(UpdateButton);

            run.Click("GreenButton");

            run.WaitForScreen(Installed, "button GreenButton \"Launch\"");
            // Progress must reach 100%, and a loading screen with a progress bar size must appear
            // along the way.
            Assert.Contains(run.Screens(), s => s.Contains("text ProgressPercent: 100%"));
            Assert.Contains(run.Screens(), s => s.Contains("text LoadingText: Loading...") && s.Contains("size Progress:"));
            Assert.Contains("DalmeVan app 1.0.1 started", File.ReadAllText(run.App));
            // The execute bit for others is polled for up to five seconds rather than checked
            // once.
            Assert.True(SpinWait.SpinUntil(() => File.GetUnixFileMode(run.App).HasFlag(UnixFileMode.OtherExecute), 5000));
            Assert.Equal("{\"AppVersion\":\"1.0.1\"}", File.ReadAllText(run.StoredData));
        }

        [Fact]
        public void CloseDuringDownloadAbortsItAndRestoresTheButtons()
        {
            using var run = new LauncherRun().Release("1.0.1").Stored("1.0.0").Serve().Play();
            run.WaitForScreen(UpdateButton);

            // Both clicks go in one write, so Close arrives while the download runs. After the
            // abort, Launch reopens the update panel without the earlier message.
            run.Click("GreenButton", "CloseButton");
            run.WaitForLine("Request Aborted!");
            run.WaitForScreen("button AppButton \"Launch\"");
            run.Click("AppButton");

            run.WaitForScreen(UpdateButton, SkipButton);
            Assert.DoesNotContain("text Message:", run.Screen());
        }

        [Fact]
        public void CancelOnFirstLaunchKeepsSkipHidden()
        {
            // 96 MiB of padding keeps the first-launch download running long enough to press
            // Cancel. After the abort, the panel offers Update with no gray button at all.
            using var run = new LauncherRun().Release("1.0.1", padding: 96 * 1024 * 1024).Serve().Play();
            run.WaitForScreen("button GrayButton \"Cancel\"");

            run.Click("GrayButton");

            run.WaitForLine("Request Aborted!");
            Assert.DoesNotContain("GrayButton", run.WaitForScreen(UpdateButton));
        }

        [Fact]
        public void FailedDownloadOffersTryAgain()
        {
            using var run = new LauncherRun().Release("1.0.1", app: false).Serve().Play();
            run.WaitForScreen("text Message: The download failed.", "button GreenButton \"Try Again\"");
            // The app is added only after the failure, so the second attempt finds it and
            // installs.
            run.AddApp("1.0.1");

            run.Click("GreenButton");

            run.WaitForScreen(Installed);
        }

        [Theory]
        [InlineData("GrayButton")]
        [InlineData("GreenButton")]
        [InlineData("AppButton")]
        public void LaunchStartsTheAppAndQuits(string button)
        {
            using var run = new LauncherRun().Release("1.0.1").Stored("1.0.0").Serve().Play();
            run.WaitForScreen(SkipButton);
            // GrayButton is Skip and launches the stored 1.0.0. For the other two cases
            // GreenButton updates first, and AppButton also needs the panel closed. Both of those
            // cases start 1.0.1.
            if (button != "GrayButton")
            {
                run.Click("GreenButton");
                run.WaitForScreen("button GreenButton \"Launch\"");
            }
            if (button == "AppButton")
            {
                run.Click("CloseButton");
                run.WaitForScreen("button AppButton \"Launch\"");
            }

            run.Click(button);

            run.WaitForLine($"DalmeVan app {(button == "GrayButton" ? "1.0.0" : "1.0.1")} started");
            Assert.True(run.Quits());
        }

        [Fact]
        public void MainViewShowsTheInstalledVersionOnceChecked()
        {
            using var run = new LauncherRun().Release("1.0.1").Stored("1.0.0").Serve().Play();

            var screen = run.WaitForScreen("text AppVersion: v1.0.0", "text AppDescription: Message 1.0.1");
            // The first screen printed still shows the loading text. Once the check ends, the main
            // view shows the stored v1.0.0 and the server's message, without it.
            Assert.Contains("text LoadingText: Loading...", run.Screens().First());
            Assert.DoesNotContain("LoadingText", screen);
        }

        [Theory]
        [InlineData(4, "size Panel: 900x630")]
        [InlineData(40, "size Panel: 900x760")]
        public void WhatsNewShowsTheNotesAndResizesThePanel(int noteLines, string resized)
        {
            // Four note lines give a 900x630 panel and forty give 900x760. The panel starts at
            // 900x480, and Back returns it there with WhatNewText shown again.
            var notes = string.Join("\n", Enumerable.Range(1, noteLines).Select(i => "- note " + i));
            using var run = new LauncherRun().Release("1.0.1", notes: notes).Stored("1.0.0").Serve().Play();
            run.WaitForScreen(UpdateButton, "size Panel: 900x480");

            run.Click("WhatNewButton");
            var screen = run.WaitForScreen(resized, "button BackButton \"Back\"");
            run.Click("BackButton");

            Assert.Contains("- note " + noteLines, screen);
            Assert.DoesNotContain("WhatNewText", screen);
            run.WaitForScreen("size Panel: 900x480", "text WhatNewText: Message 1.0.1 A new version is available. What's new?");
        }

        [Fact]
        public void ToolbarMinimisesTogglesFullScreenAndCloses()
        {
            // No release or server is needed. Minimize switches to windowed with its button
            // disabled until the window is hidden, then returns to full screen. FullScreen
            // switches to windowed, and Close quits with exit code 0.
            using var run = new LauncherRun().Play();
            run.WaitForScreen("window: full screen", "button Minimize \"_\"");

            run.Click("Minimize");
            run.WaitForScreen("window: windowed", "button Minimize \"_\" (disabled)");
            run.WaitForLine("WindowMinimizer: window hidden");
            run.WaitForScreen("window: full screen", "button Minimize \"_\"");

            run.Click("FullScreen");
            run.WaitForScreen("window: windowed", "button FullScreen \"[ ]\" (disabled)");
            run.WaitForScreen("window: windowed", "button Close \"X\"");

            run.Click("Close");
            Assert.True(run.Quits());
        }
    }
}
