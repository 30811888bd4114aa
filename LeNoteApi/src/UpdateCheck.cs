/*
 * Asks the update server for the newest build: GET <serverUrl>update.json, which answers
 * {"BuildNum":"1.0.0.1","Url":"http://.../LeNoteSetup.exe","Sha256":"<64 hex digits>"}.
 * Shared by both programs; free of WPF.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

namespace LeNoteApi
{
    public class UpdateInfo
    {
        public string BuildNum;
        public string Url;
        public string Sha256;
    }

    public static class UpdateCheck
    {
        /// <summary>
        /// The server's newest build, or null when the server cannot be reached or its answer
        /// lacks a build number, an http(s) installer address with a file name, or a SHA-256.
        /// </summary>
        public static UpdateInfo Query(string serverUrl)
        {
            try
            {
                string text;
                using (var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) })
                {
                    text = client.GetStringAsync(new Uri(new Uri(serverUrl), "update.json")).GetAwaiter().GetResult();
                }
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    JsonElement root = doc.RootElement;
                    var info = new UpdateInfo()
                    {
                        BuildNum = root.GetProperty("BuildNum").GetString(),
                        Url = root.GetProperty("Url").GetString(),
                        Sha256 = root.GetProperty("Sha256").GetString()
                    };
                    Uri url;
                    if (string.IsNullOrWhiteSpace(info.BuildNum)
                        || !Uri.TryCreate(info.Url, UriKind.Absolute, out url)
                        || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
                        || string.IsNullOrEmpty(Path.GetFileName(url.LocalPath))
                        || info.Sha256 == null || Convert.FromHexString(info.Sha256).Length != 32)
                    {
                        return null;
                    }
                    return info;
                }
            }
            catch (Exception)
            {
                // Unreachable server, bad JSON, a missing field or a SHA-256 that is not hex.
                return null;
            }
        }

        /// <summary>Where the installer of this build is kept for the updater: %AppData%\Le-Note\&lt;its file name&gt;.</summary>
        public static string InstallerPath(UpdateInfo info)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, Path.GetFileName(new Uri(info.Url).LocalPath));
        }

        /// <summary>True when the build number is newer than the running program's file version.</summary>
        public static bool IsNewer(string buildNum)
        {
            Version current;
            Version newest;
            string local = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
            return Version.TryParse(local, out current) && Version.TryParse(buildNum, out newest) && newest > current;
        }

        /// <summary>SHA-256 of the file as upper-case hex; empty (matching no hash) when it cannot be read.</summary>
        public static string Sha256OfFile(string fileName)
        {
            try
            {
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return Convert.ToHexString(SHA256.HashData(file));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
