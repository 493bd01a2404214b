// Stand-in for the launcher's servers, on this machine only: the version API on the ServerConfig's local URL
// (it answers the newest release of its releases folder and wants the config's version token as x-api-key),
// and the content server on https://127.0.0.1:443, which packs a release's app folder into the zip the
// launcher downloads.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Program
    {
        private const string ContentRoute = "/static/app_files/versions/";

        public static void Main(string[] args)
        {
            var releases = args.Length > 0 ? args[0] : "releases";
            var app = Start(releases);
            Console.WriteLine($"Serving {Path.GetFullPath(releases)}; Ctrl+C stops.");
            app.WaitForShutdown();
        }

        /// <summary>Starts both servers on the releases folder; the version token is read from the config file.</summary>
        public static WebApplication Start(string releases, string configFile = null)
        {
            var config = JObject.Parse(File.ReadAllText(configFile ?? Path.Combine(AppContext.BaseDirectory, "ServerConfig.json")));
            var apiUrl = new Uri((string)config["_localUrl"]);
            var key = (string)config["_localVersionToken"];

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.ListenLocalhost(apiUrl.Port);
                kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(Certificate()));
            });
            var app = builder.Build();
            app.Run(async context =>
            {
                var path = context.Request.Path.Value ?? "";
                var newest = Directory.GetDirectories(releases).Select(Path.GetFileName)
                    .OrderByDescending(v => v.Split('.').Select(n => int.TryParse(n, out var i) ? i : 0).Concat(new[] { 0, 0, 0 })
                        .Take(3).Aggregate(0L, (sum, n) => sum * 100000 + n))
                    .FirstOrDefault();
                if (path.EndsWith("/core/app_version/") || path.EndsWith("/api_core/app_version/"))
                {
                    if (context.Request.Headers["x-api-key"] != key)
                    {
                        context.Response.StatusCode = StatusCodes.Status403Forbidden;
                        await context.Response.WriteAsync("{\"success\":false,\"errors\":{\"error_message\":\"Invalid API key\"}}");
                        return;
                    }
                    var answer = newest == null
                        ? new JObject { ["success"] = false, ["errors"] = new JObject { ["error_message"] = "No release found" } }
                        : new JObject { ["success"] = true, ["data"] = Release(releases, newest) };
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(answer.ToString());
                    return;
                }
                // <version>/<platform>/<name>.zip is the release's folder <version>/<platform>/<name> packed.
                var folder = path.StartsWith(ContentRoute) && path.EndsWith(".zip")
                    ? Path.Combine(releases, path.Substring(ContentRoute.Length, path.Length - ContentRoute.Length - 4))
                    : null;
                if (folder == null || folder.Contains("..") || !Directory.Exists(folder))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                var zip = new MemoryStream();
                ZipFile.CreateFromDirectory(folder, zip);
                context.Response.ContentType = "application/zip";
                context.Response.ContentLength = zip.Length;
                await context.Response.Body.WriteAsync(zip.ToArray());
            });
            app.Start();
            return app;
        }

        private static JObject Release(string releases, string version)
        {
            var release = JObject.Parse(File.ReadAllText(Path.Combine(releases, version, "release.json")));
            release["version"] = version;
            return release;
        }

        private static X509Certificate2 Certificate()
        {
            var request = new CertificateRequest("CN=content.example", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("content.example");
            request.CertificateExtensions.Add(names.Build());
            var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
