/*
 * Tests the launcher's data layer and small helpers. These are Repository saving, reading and
 * deleting LauncherData under a temporary XDG_CONFIG_HOME, reading a JSON text asset from a
 * Resources folder beside the test binaries, ServerConfig choosing its URL, token and API URL by a
 * private type, the ToEnum extension, Log output, and the message testWebGLtvOS prints on start.
 * CaptureConsole, also used by the other test classes, swaps Console.Out to collect what an action
 * prints.
 */
using System;
using System.IO;
using System.Reflection;
using Data.Models;
using SyneLix;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        /// <summary>
        /// Console.Out is process-wide, so the old writer is put back in finally even if the action
        /// throws. Anything else printing at the same moment would land in this capture too.
        /// </summary>
        internal static string CaptureConsole(Action action)
        {
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void RepositorySavesReadsAndDeletesTheLauncherData()
        {
            var folder = Directory.CreateTempSubdirectory("launcher").FullName;
            // Repository is expected to keep its file under XDG_CONFIG_HOME, so a fresh temporary
            // folder means no saved data at the start. The variable is cleared and the folder
            // removed afterwards.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                var repository = new Repository();
                Assert.Null(repository.LauncherData.AppVersion);
                repository.LauncherData.AppVersion = "1.2.3";
                repository.Save();

                // A new Repository reads from disk, so this proves Save wrote the file. After
                // Delete, another new Repository again starts with a null version.
                Assert.Equal("1.2.3", new Repository().LauncherData.AppVersion);
                repository.Delete();
                Assert.Null(new Repository().LauncherData.AppVersion);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ReadResourceReadsATextAssetFromResources()
        {
            // The file goes to Resources/Tests/launcher.json beside the test binaries. The path
            // given to ReadResource leaves out the .json extension, and a missing resource gives
            // null rather than throwing.
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Tests", "launcher.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "{\"AppVersion\":\"2.0.0\"}");

            Assert.Equal("2.0.0", new Repository().ReadResource<LauncherData>("Tests/launcher").AppVersion);
            Assert.Null(new Repository().ReadResource<LauncherData>("Tests/missing"));
        }

        [Theory]
        [InlineData(ServerConfig.Type.Local, "http://local/", "local-key", "http://local/api/v1.0")]
        [InlineData(ServerConfig.Type.Stage, "http://stage/", "stage-key", "http://stage/api")]
        [InlineData(ServerConfig.Type.Production, "http://production/", "production-key", "http://production/api/v1.0")]
        public void ServerConfigPicksUrlAndTokenByType(ServerConfig.Type type, string url, string token, string apiUrl)
        {
            var config = ScriptableObject.CreateInstance<ServerConfig>();
            foreach (var name in new[] { "local", "stage", "production" })
            {
                typeof(ServerConfig).GetField($"_{name}Url", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, $"http://{name}/");
                typeof(ServerConfig).GetField($"_{name}VersionToken", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, $"{name}-key");
            }
            typeof(ServerConfig).GetField("_type", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, type);

            Assert.Equal(url, config.ServerUrl);
            Assert.Equal(token, config.VersionToken);
            Assert.Equal(apiUrl, config.ApiUrl);
        }

        [Fact]
        public void ToEnumIgnoresCaseAndFallsBackOnlyForEmpty()
        {
            // A null string gives the fallback, a lower-case name still matches Production, and an
            // unknown name throws instead of falling back.
            Assert.Equal(ServerConfig.Type.Stage, ((string)null).ToEnum(ServerConfig.Type.Stage));
            Assert.Equal(ServerConfig.Type.Production, "production".ToEnum(ServerConfig.Type.Local));
            Assert.Throws<ArgumentException>(() => "Unknown".ToEnum(ServerConfig.Type.Local));
        }

        [Fact]
        public void LogPrintsInADevelopmentBuild()
        {
            Assert.Contains("checking version", CaptureConsole(() => Log.Info("checking version")));
        }

        [Fact]
        public void TestWebGLtvOSLogsOnStart()
        {
            var output = CaptureConsole(() =>
            {
                // One frame is enough for the component's Start to run and print, and the object
                // is destroyed afterwards.
                var gameObject = new GameObject("Test");
                gameObject.AddComponent<testWebGLtvOS>();
                PlayerLoop.RunFrame();
                UnityEngine.Object.Destroy(gameObject);
            });

            Assert.Contains("Only for WebGL ot tvOS", output);
        }
    }
}
