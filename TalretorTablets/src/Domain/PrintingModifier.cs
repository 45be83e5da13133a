/*
 * Pairs an integer id with a description under key D.
 */
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class PrintingModifier {
		public int Id { get; set; }
		[JsonProperty("D")]
		public string Description { get; set; }
	}
}
