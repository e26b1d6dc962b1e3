// Stand-in for the servers that the updater talks to: the firmware server, the location service,
// the tool version service and the usage-event collector. It answers on a localhost address from a
// firmware folder given at start:
//   model.txt          the model that the firmware server knows
//   tool_version.txt   the newest version of the updater
//   WW, CN, JA_WW, JA_CN   one folder per panel: the package's files and its version.txt
//   events.log         written here: one line per usage event received
// Start: FirmwareServer <url ending in /> <firmware folder>
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace FirmwareServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string url;
        private readonly string folder;
        private readonly object eventsLock = new object();

        public Server(string url, string folder)
        {
            this.url = url;
            this.folder = folder;
            listener.Prefixes.Add(url);
        }

        public static void Main(string[] args)
        {
            new Server(args[0], args[1]).Start();
            Console.WriteLine("Serving " + args[1] + " on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            try
            {
                if (path == "checkFirmware")
                {
                    Reply(context, CheckFirmware(JsonNode.Parse(body)));
                }
                else if (path.StartsWith("download/"))
                {
                    MemoryStream zip = new MemoryStream();
                    ZipFile.CreateFromDirectory(PanelFolder(path.Substring("download/".Length)), zip);
                    Reply(context, zip.ToArray(), "application/zip");
                }
                else if (path == "region")
                {
                    // The country of this machine's region settings, and the city of its time zone.
                    string zone = TimeZoneInfo.Local.Id;
                    Reply(context, new JsonObject
                    {
                        ["countryCode"] = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                        ["city"] = zone.Contains('/') ? zone.Substring(zone.LastIndexOf('/') + 1).Replace('_', ' ') : ""
                    });
                }
                else if (path == "cn/toolVersion" || path == "ww/toolVersion")
                {
                    Reply(context, new JsonObject { ["version"] = ReadText("tool_version.txt") });
                }
                else if (path == "events")
                {
                    lock (eventsLock)
                    {
                        File.AppendAllText(Path.Combine(folder, "events.log"), JsonNode.Parse(body).ToJsonString() + Environment.NewLine);
                    }
                    Reply(context, new JsonObject { ["result_code"] = "200" });
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(path + ": " + e.Message);
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }

        private JsonObject CheckFirmware(JsonNode request)
        {
            string panel = (string)request["panel"];
            if ((string)request["model"] != ReadText("model.txt") || !Directory.Exists(PanelFolder(panel)))
            {
                return new JsonObject { ["result_code"] = "422" };
            }
            string version = ReadText(Path.Combine(panel, "version.txt"));
            if (ParseVersion((string)request["version"]) >= ParseVersion(version))
            {
                return new JsonObject { ["result_code"] = "200" };
            }
            return new JsonObject
            {
                ["result_code"] = "2001",
                ["version"] = version,
                ["ota_file_path"] = url + "download/" + panel
            };
        }

        private static Version ParseVersion(string version)
        {
            return Version.Parse(version.TrimStart('V', 'v'));
        }

        private string PanelFolder(string panel)
        {
            return Path.Combine(folder, panel);
        }

        private string ReadText(string file)
        {
            return File.ReadAllText(Path.Combine(folder, file)).Trim();
        }

        private static void Reply(HttpListenerContext context, JsonObject reply)
        {
            Reply(context, Encoding.UTF8.GetBytes(reply.ToJsonString()), "application/json");
        }

        private static void Reply(HttpListenerContext context, byte[] data, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
