/*
 * Covers the two records the program keeps of the user. The first is a usage event sent through
 * PurpleHermitService to the stub collector, which the test reads back from events.log in its data
 * folder. The second is the privacy choice saved beside the uuid in config.txt. Both tests run in
 * a fresh data folder, and the first also points Config.ServerUrl at a free local port.
 */
using System.IO;
using System.Threading.Tasks;
using AU3500_FWUpdater.Model;
using AU3500_FWUpdater.PurpleHermit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AU3500_FWUpdater.Tests
{
    public class UsageEventTests
    {
        private readonly string dataFolder = TestSupport.NewDataFolder();

        [Fact]
        public async Task AnEventReachesTheCollectorUnderTheTrackingNames()
        {
            Config.ServerUrl = TestSupport.FreeLocalUrl();
            FirmwareServer.Server server = new FirmwareServer.Server(Config.ServerUrl, dataFolder);
            server.Start();
            try
            {
                MatomoData mdata = new MatomoData
                {
                    Idsite = 6, Rec = 1, EC = "update", EA = "click", EN = "start", EV = 0,
                    Dimension1 = "uuid-1", Country = "TW", Lang = "en-US", City = "Taipei"
                };

                await PurpleHermitService.Instance.Run("Table_Staging", "matomo", mdata.ToJson(), "ww");

                // The file is parsed whole as one object, which holds only because this test sends
                // exactly one event.
                JObject record = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "events.log")));
                Assert.Equal("Table_Staging", record["project"].ToString());
                Assert.Equal("matomo", record["type"].ToString());
                Assert.Equal("ww", record["region"].ToString());
                // data travels as a JSON string inside the record, so it is parsed a second time.
                JObject data = JObject.Parse(record["data"].ToString());
                Assert.Equal(6, (long)data["idsite"]);
                Assert.Equal(1, (int)data["rec"]);
                Assert.Equal("update", data["e_c"].ToString());
                Assert.Equal("click", data["e_a"].ToString());
                Assert.Equal("start", data["e_n"].ToString());
                Assert.Equal(0, (long)data["e_v"]);
                Assert.Equal("uuid-1", data["dimension1"].ToString());
                Assert.Equal("TW", data["country"].ToString());
                Assert.Equal("en-US", data["lang"].ToString());
                Assert.Equal("Taipei", data["city"].ToString());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void APrivacyChoiceIsSavedAndLoadedBackBesideTheUuid()
        {
            // No config file exists yet, so LoadConfig writes one with only the uuid line and
            // reports no saved choice.
            Assert.False(Config.LoadConfig());
            Assert.False(Config.isPrivacyAgree);
            string uuidLine = File.ReadAllLines(Config.ConfigFilePath)[0];
            Assert.StartsWith("uuid:", uuidLine);
            Assert.True(uuidLine.Length > "uuid:".Length);

            Config.SavePrivacyChoice(true);
            // Clearing the flag makes the next assert prove that LoadConfig read true back from
            // the file.
            Config.isPrivacyAgree = false;
            Assert.True(Config.LoadConfig());
            Assert.True(Config.isPrivacyAgree);

            Config.SavePrivacyChoice(false);
            Assert.True(Config.LoadConfig());
            Assert.False(Config.isPrivacyAgree);
            // SavePrivacyChoice drops the old privacy line before appending the new one, so the
            // uuid stays on the first line.
            Assert.Equal(uuidLine, File.ReadAllLines(Config.ConfigFilePath)[0]);
        }
    }
}
