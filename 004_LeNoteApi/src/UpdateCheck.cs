/*
 * Asks the update server for the newest build: GET <serverUrl>update.json, which answers
 * {"BuildNum":"1.0.0.1","Url":"http://.../LeNoteSetup.exe","Sha256":"<64 hex digits>"}.
 * Shared by both programs; free of WPF.
 */
using System;
using System.IO;
using System.Net.Http;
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
    }
}
