/*
 * Describes a payment method; Visible is a plain JSON bool, not the 1/0 form that BoolConverter
 * produces.
 */
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class PaymentWay {
		public string Id { get; set; }
		[JsonProperty("D")]
    public string Description { get; set; }
		[JsonProperty("T")]
		public string PrintType { get; set; }
		[JsonProperty("V")]
		public bool Visible { get; set; }
	}
}
