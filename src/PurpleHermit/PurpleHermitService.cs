using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AU3500_FWUpdater.PurpleHermit
{
    /// <summary>
    /// Sends usage events to the collector at Config.ServerUrl.
    /// </summary>
    public class PurpleHermitService
    {
        public static PurpleHermitService Instance { get; } = new PurpleHermitService();

        private PurpleHermitService()
        {
        }

        /// <summary>
        /// Sends one record: the project's table, the event type, its JSON and the region ("cn" or
        /// "ww"). A failure is logged by the post and never thrown.
        /// </summary>
        public async Task Run(string project, string type, string data, string region)
        {
            JObject record = new JObject
            {
                { "project", project },
                { "type", type },
                { "data", data },
                { "region", region }
            };
            await WebService.Post("events", record);
        }
    }
}
