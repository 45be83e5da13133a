/*
 * Holds a group's id, description and color under short JSON keys.
 */
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class Group {
		public string Id { get; set; }
		[JsonProperty("D")]
    public string Description { get; set; }
		[JsonProperty("Co")]
		public string Color { get; set; }
	}
}
