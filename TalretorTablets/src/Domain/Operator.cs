/*
 * Describes an operator sent to tablets. The web password is kept off the wire, and only the fact
 * that one exists is exposed.
 */
using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System;

namespace Talretor.Tablets.Domain {
	public class Operator {
		public string Id { get; set; }

		[JsonProperty( "Na" )]
		public string Name { get; set; }

    [JsonIgnore]
		public string WebPassword { get; set; }
		
    /// <summary>
    /// Computed from WebPassword with no setter, so it is written as 1 only when a password is set,
    /// and it cannot be filled in by deserialization.
    /// </summary>
    [JsonProperty( PropertyName = "HasP", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter( typeof( BoolConverter ) )]
		public bool HasWebPassword { get {  return !string.IsNullOrEmpty(this.WebPassword); } }

		[JsonProperty( PropertyName = "A", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter( typeof( BoolConverter ) )]
		public bool Active { get; set; }

		/// <summary>
		/// Omitted when it is null.
		/// </summary>
		[JsonProperty( PropertyName = "G", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string GroupId { get; set; }
	}
}
