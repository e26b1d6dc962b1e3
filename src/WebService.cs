using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// The firmware server, the location service and the tool version service at Config.ServerUrl.
    /// A failure is logged and gives null or false: none of these throws.
    /// </summary>
    public class WebService
    {
        internal static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Posts the request to the firmware server. The reply's result_code is "2001" (with
        /// version and ota_file_path), "200" (no newer firmware) or "422" (model or panel unknown).
        /// </summary>
        public async Task<JObject> CheckFirmware(JObject request)
        {
            return await Post("checkFirmware", request);
        }

        /// <summary>
        /// The location service: countryCode and city.
        /// </summary>
        public async Task<JObject> CheckRegion()
        {
            return await Get("region");
        }

        public static async Task<bool> StartDownload(string url, string file, bool append)
        {
            try
            {
                using (Stream body = await Http.GetStreamAsync(url))
                using (FileStream fs = new FileStream(file, append ? FileMode.Append : FileMode.Create))
                {
                    await body.CopyToAsync(fs);
                }
                return true;
            }
            catch (Exception e)
            {
                Config.Log("StartDownload fail:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unzips the entries that match fileFilter ("" for all) into targetFolder ("" for the
        /// zip's own folder), replacing what is there.
        /// </summary>
        public static bool Decompression(string zipFile, string targetFolder, string password, string fileFilter)
        {
            try
            {
                FastZip fastZip = new FastZip { Password = password == "" ? null : password };
                fastZip.ExtractZip(zipFile, targetFolder == "" ? Path.GetDirectoryName(zipFile) : targetFolder, fileFilter);
                return true;
            }
            catch (Exception e)
            {
                Config.Log("Decompression fail:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Whether the server answers.
        /// </summary>
        public static bool HasInternetConnected()
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                using (HttpResponseMessage response = Http.Send(new HttpRequestMessage(HttpMethod.Head, Config.ServerUrl), cts.Token))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Config.Log("HasInternetConnected fail:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Tells the user when the server's side (cn or ww) has a newer version of this tool.
        /// </summary>
        public static async void CheckVersion(bool isCN)
        {
            try
            {
                JObject result = await Get((isCN ? "cn" : "ww") + "/toolVersion");
                if (result == null)
                {
                    return;
                }
                Version newest = Version.Parse(result["version"].ToString());
                if (newest > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    Config.Log("Tool version " + newest + " is available");
                    new Dialog(CultureHelper.Translate("NewVersion_Title"), string.Format(CultureHelper.Translate("NewVersion_String"), newest)).ShowDialog();
                }
            }
            catch (Exception e)
            {
                Config.Log("CheckVersion fail:" + e.Message);
            }
        }

        private static async Task<JObject> Get(string path)
        {
            try
            {
                return JObject.Parse(await Http.GetStringAsync(Config.ServerUrl + path));
            }
            catch (Exception e)
            {
                Config.Log(path + " fail:" + e.Message);
                return null;
            }
        }

        internal static async Task<JObject> Post(string path, JObject body)
        {
            try
            {
                StringContent content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await Http.PostAsync(Config.ServerUrl + path, content))
                {
                    response.EnsureSuccessStatusCode();
                    return JObject.Parse(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                Config.Log(path + " fail:" + e.Message);
                return null;
            }
        }
    }
}
