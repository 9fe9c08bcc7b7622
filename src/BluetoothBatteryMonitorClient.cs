/*
 * Fetches a JSON device list from a fixed local HTTP endpoint and turns it into
 * BluetoothBatteryInfo objects. GetBluetoothBatteryInfoArray calls
 * SendRequestToBluetoothBatteryMonitor, which yields the response body only on a 200 status and
 * null otherwise. It then decodes that body into the wrapper BluetoothBatteryInfoArray and hands
 * back its devices. Failure at any step ends in an empty array rather than an exception, so
 * callers never receive null.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BatteryGadget
{
    // must be object
    [JsonObject]
    public class BluetoothBatteryInfoArray
    {
        [JsonProperty("devices")]
        public BluetoothBatteryInfo[] devices { get; set; }
        [JsonProperty("version")]
        public string version { get; set; }
    }
    // must be object
    [JsonObject]
    public class BluetoothBatteryInfo
    {
        [JsonProperty("connected")]
        public bool connected { get; set; }
        [JsonProperty("extra")]
        public string extra { get; set; }
        [JsonProperty("icon")]
        public string icon { get; set; }
        [JsonProperty("level")]
        public int level { get; set; } = -1;
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("secs_since_update")]
        public int secs_since_update { get; set; }
    }

    public class BluetoothBatteryMonitorClient
    {
        /// <summary>
        /// A single HttpClient per client object, reused for every request it sends.
        /// </summary>
        private HttpClient client = new HttpClient();

        public BluetoothBatteryMonitorClient()
        {
        }

        public async Task<BluetoothBatteryInfo[]> GetBluetoothBatteryInfoArray()
        {
            try
            {
                var json = await SendRequestToBluetoothBatteryMonitor();
                if (json != null)
                {
                    var jsonSettings = new JsonSerializerSettings
                    {
                        // decode setting
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    var batteryInfoList = JsonConvert.DeserializeObject<BluetoothBatteryInfoArray>(json, jsonSettings);
                    // A body of the literal null yields a null wrapper, so this line throws and
                    // the catch turns that into an empty array; a wrapper without devices falls
                    // through to the same empty result.
                    if (batteryInfoList.devices != null) return batteryInfoList.devices;
                }
            }
            catch (Exception)
            {
            }
            return new BluetoothBatteryInfo[] { };
        }

        private async Task<string> SendRequestToBluetoothBatteryMonitor()
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:9876/devices"))
                using (var response = await client.SendAsync(request))
                {
                    // Any status other than 200 falls through to null, as do connection errors
                    // caught below.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception)
            {
                // nothing
            }
            return null;
        }
    }
}
