/*
 * Describes an extra for a product: its id, how many times it is free, its price and a maximum
 * quantity.
 */
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class ProductExtra {
		[JsonProperty("Pr")]
		public string ProductId { get; set; }
		[JsonProperty("FN")]
		public int FreeTimes { get; set; }
		[JsonProperty("P")]
		public double Price { get; set; }
		[JsonProperty("MaxQ")]
		public int MaxQuantity { get; set; }
	}
}
