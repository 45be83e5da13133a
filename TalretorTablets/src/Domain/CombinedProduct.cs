/*
 * Extends Product with a second product id and a soda description under short JSON keys;
 * JsonIgnore overrides the FstId name, so FirstProductId is neither written nor read.
 */
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class CombinedProduct : Product {
    [JsonIgnore]
    [JsonProperty("FstId")]
		public string FirstProductId { get; set; }
		[JsonProperty("S")]
		public string SecondProductId { get; set; }
		[JsonProperty("So")]
    public string SodaDescription { get; set; }
	}
}
