/*
 * Links a product id to a quantity and an optional flag. Whole quantities are written without
 * decimals.
 */
using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Talretor.Tablets.Domain {
	public class ProductBasic {
		
		[JsonProperty("Pr")]
		public string ProductId { get; set; }
		
    [JsonProperty("Q")]
    [JsonConverter(typeof(Talretor.Tablets.Json.DoubleConverter))]
		public double Quantity { get; set; }

		/// <summary>
		/// Because the default is true, true is omitted and false is written as 0. A missing O key
		/// leaves the property at the CLR default of false, because Ignore does not apply
		/// DefaultValue when reading.
		/// </summary>
		[JsonProperty(PropertyName = "O", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [DefaultValue(true)]
    [JsonConverter(typeof(BoolConverter))]
    public bool Optional { get; set; }
	}
}
