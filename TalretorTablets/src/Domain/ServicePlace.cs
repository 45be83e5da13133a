using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talretor.Tablets.Domain
{
    /// <summary>
    /// Shops usually have several different places where the service is performed, for example dining in the shop, as take-away, in the garden, deliveries, etc.
    /// The service places make this taxation and bookkeeping possible.
    /// </summary>
    public class ServicePlace
    {
        /// <summary>
        /// Unique id that identifies this service place in the system
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Description that is displayed to the end user.
        /// </summary>
        [JsonProperty("N")]
        public string Name { get; set; }
        
        [JsonProperty("Bg")]
        public string BackgroundColor { get; set; }
        [JsonProperty("Tpv")]
        public string TPV { get; set; }

        [JsonProperty("Pr")]
        public string PriceId { get; set; }

        [JsonProperty(PropertyName = "AskD", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool AskDinners { get; set; }

        [JsonProperty("DocT")]
        public string DefaultDocType { get; set; }

        public List<Table> Tables { get; set; }

        /// <summary>
        /// Contructor.
        /// </summary>
        public ServicePlace()
        {
            Tables = new List<Table>();
        }
    }
}
