using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System;

namespace Talretor.Tablets.Domain
{
    /// <summary>
    /// This class defines how a product can be on the screen for quick selection and just to add a unit.
    /// </summary>
    public class ProductFast
    {
        /// <summary>
        /// If the focus is limited to a service place, this is the id of the service place.
        /// </summary>
        [JsonProperty("P")]
        public string ServicePlaceId { get; set; }

        /// <summary>
        /// If the fast line will be shown only in a limited timespan, this is the start of the period.
        /// </summary>
        [JsonProperty("S")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The fast line will be shown up to this time.
        /// </summary>
        [JsonProperty("E")]
        public DateTime EndTime { get; set; }
    }
}
