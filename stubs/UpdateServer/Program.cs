// Stand-in for the update server (the code names no address or format): serves, on http://localhost:<port>/,
// update.json = {"BuildNum","Url","Sha256"} (what LeNoteApi.UpdateCheck reads) and the installer it names,
// an unsigned file made here, which LeNoteSetting's signature check refuses.
// Start: dotnet run --project stubs/UpdateServer -- [port (8765)] [newest build number (1.0.0.1)]
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UpdateServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string buildNum = args.Length > 1 ? args[1] : "1.0.0.1";
            string prefix = "http://localhost:" + port + "/";

            byte[] installer = Encoding.ASCII.GetBytes("MZ LeNote stand-in installer " + buildNum + ", unsigned\r\n");
            string info = JsonSerializer.Serialize(new
            {
                BuildNum = buildNum,
                Url = prefix + "LeNoteSetup.exe",
                Sha256 = Convert.ToHexString(SHA256.HashData(installer))
            });

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Update server stand-in on " + prefix + ", newest build " + buildNum);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] body = null;
                if (path == "/update.json")
                {
                    body = Encoding.UTF8.GetBytes(info);
                    context.Response.ContentType = "application/json";
                }
                else if (path == "/LeNoteSetup.exe")
                {
                    body = installer;
                    context.Response.ContentType = "application/octet-stream";
                }
                Console.WriteLine(context.Request.HttpMethod + " " + path + " -> " + (body == null ? 404 : 200));
                if (body == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }
    }
}
