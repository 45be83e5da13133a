/*
 * Models one node of a family tree whose children are nested subfamilies and products, serialized
 * with short JSON keys. Description is JsonIgnore'd, so clients see only ShowDescription. Colors
 * and the default group are left out of the JSON when they hold their default values.
 * RegisterOrder is created in the constructor, but the two lists stay null until their Add method
 * first runs.
 */
using Talretor.Tablets.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Talretor.Tablets.Domain {
	public class Family {
		public string Id { get; set; }

		[JsonProperty("Des")]
		[JsonIgnore]
		public string Description { get; set; }
		[JsonProperty("S")]
		public string ShowDescription { get; set; }

		[JsonProperty("Sub")]
		public List<Family> Subfamilies { get; set; }

		[JsonProperty("Pro")]
		public List<Product> Products { get; set; }

		/// <summary>
		/// DefaultValueHandling.Ignore drops Bg only when the value equals "5237992" exactly; any
		/// other value, including null, is still written.
		/// </summary>
		[JsonProperty(PropertyName = "Bg", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue("5237992")]
		public string BackgroundColor { get; set; }

		[JsonProperty(PropertyName = "Co", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue("0")]
		public string TextColor { get; set; }

		[JsonProperty("O")]
		public Dictionary<string, int> RegisterOrder { get; set; }

		[JsonProperty("Img")]
		public string ImageUrl { get; set; }

	  [JsonProperty("DG")]
    public string DefaultGroup { get; set; }

    public Family() {
			this.RegisterOrder = new Dictionary<string, int>();
		}

		/// <summary>
		/// Creates the list on first use, so a family with no subfamilies serializes Sub as null
		/// rather than an empty array.
		/// </summary>
		public void AddSubfamily( Family family ) {
			if( this.Subfamilies == null ) {
				this.Subfamilies = new List<Family>();
			}
			this.Subfamilies.Add( family );
		}

		public void AddProduct( Product product ) {
			if( this.Products == null ) {
				this.Products = new List<Product>();
			}
			this.Products.Add( product );
		}

    /// <summary>
    /// Newtonsoft calls ShouldSerialize&lt;Property&gt; by convention: a DefaultGroup of "0" omits
    /// DG, while null and every other value are written.
    /// </summary>
    public bool ShouldSerializeDefaultGroup() {
      return !"0".Equals(this.DefaultGroup);
    }
	}
}
