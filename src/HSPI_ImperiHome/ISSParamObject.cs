/*
 * Key/value pair serialized by Json.NET; unit and graphable are left out of the JSON when they are
 * null.
 */
using Newtonsoft.Json;

namespace HSPI_ImperiHome
{
    public class ISSParamObject
    {
        public string key { get; set; }
        public string value { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string unit { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? graphable { get; set; }
    }
}
