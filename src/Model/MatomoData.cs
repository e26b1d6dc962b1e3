/*
 * Holds one usage event whose JSON keys come from the JsonProperty names rather than the C#
 * property names. ToJson turns it into the string that PurpleHermitService.Run carries as its data
 * field, as UsageEventTests checks key by key.
 */
using Newtonsoft.Json;

namespace AU3500_FWUpdater.Model
{
    /// <summary>
    /// One usage event, under the Matomo HTTP tracking API's parameter names.
    /// </summary>
    public class MatomoData
    {
        [JsonProperty("idsite")]
        public long Idsite { get; set; }

        [JsonProperty("rec")]
        public int Rec { get; set; }

        [JsonProperty("e_c")]
        public string EC { get; set; }

        [JsonProperty("e_a")]
        public string EA { get; set; }

        [JsonProperty("e_n")]
        public string EN { get; set; }

        [JsonProperty("e_v")]
        public long EV { get; set; }

        [JsonProperty("dimension1")]
        public string Dimension1 { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        public string ToJson()
        {
            // Uses default Newtonsoft settings, so a string property left null is still written,
            // with a null value.
            return JsonConvert.SerializeObject(this);
        }
    }
}
