/*
 * Runs WebService against the stub server in its data folder. One test walks the whole update
 * path: checking for firmware, downloading the panel's zip and unpacking it over older files. The
 * other points at a port nothing listens on and expects null or false from every call, with no
 * exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AU3500_FWUpdater.Tests
{
    public class WebServiceTests
    {
        private readonly string dataFolder = TestSupport.NewDataFolder();

        [Fact]
        public async Task FirmwareIsFoundDownloadedAndUnpackedBesideTheZip()
        {
            string firmware = Path.Combine(dataFolder, "server");
            string package = Path.Combine(firmware, "WW");
            // The sub-folders make sure that nested entries survive the zip and come back under
            // the same folders.
            Directory.CreateDirectory(Path.Combine(package, "BM83"));
            Directory.CreateDirectory(Path.Combine(package, "APROM_VC"));
            File.WriteAllText(Path.Combine(firmware, "model.txt"), "Test Model");
            File.WriteAllText(Path.Combine(package, "version.txt"), "V1.0.0.5");
            File.WriteAllBytes(Path.Combine(package, "APROM.bin"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(package, "BM83", "bm83.bin"), new byte[] { 4, 5 });
            File.WriteAllBytes(Path.Combine(package, "APROM_VC", "APROM_VC_FW_ZH.bin"), new byte[] { 6 });
            Config.ServerUrl = TestSupport.FreeLocalUrl();
            FirmwareServer.Server server = new FirmwareServer.Server(Config.ServerUrl, firmware);
            server.Start();
            try
            {
                JObject request = new JObject
                {
                    { "mac_address", Config.MacAddress },
                    { "model", "Test Model" },
                    { "panel", "WW" },
                    { "version", "V0.0.0.1" }
                };
                JObject result = await new WebService().CheckFirmware(request);

                Assert.Equal("2001", result["result_code"].ToString());
                Assert.Equal("V1.0.0.5", result["version"].ToString());

                // This is the folder that Config.FWLanguagePath would give for ZH, built by hand
                // because that property reads the main window.
                string languageFolder = Path.Combine(dataFolder, "Firmware", Config.LanguageZH);
                Directory.CreateDirectory(languageFolder);
                // A stale four-byte APROM.bin lets the later assert show that unpacking replaced
                // it with the package's three bytes.
                File.WriteAllBytes(Path.Combine(languageFolder, "APROM.bin"), new byte[] { 9, 9, 9, 9 });
                string zip = Path.Combine(languageFolder, "FirmwareFile.zip");

                Assert.True(await WebService.StartDownload(result["ota_file_path"].ToString(), zip, false));
                // An empty target means the zip's own folder, so the files land beside
                // FirmwareFile.zip.
                Assert.True(WebService.Decompression(zip, "", "", ""));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(languageFolder, "APROM.bin")));
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(languageFolder, "BM83", "bm83.bin")));
                Assert.True(File.Exists(Path.Combine(languageFolder, "APROM_VC", "APROM_VC_FW_ZH.bin")));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task WithNoServerThereIsNoAnswerAndNothingThrows()
        {
            Config.ServerUrl = TestSupport.FreeLocalUrl();

            Assert.Null(await new WebService().CheckFirmware(new JObject { { "model", "Test Model" } }));
            Assert.Null(await new WebService().CheckRegion());
            Assert.False(WebService.HasInternetConnected());
            // The request fails before any file is opened, so nothing is written.
            Assert.False(await WebService.StartDownload(Config.ServerUrl + "download/WW", Path.Combine(dataFolder, "FirmwareFile.zip"), false));
        }
    }
}
