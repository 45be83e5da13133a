/*
 * Builds the settings that are sent to tablets from a flat dictionary of configuration keys and
 * string values. The constructor turns "S" values into bools, reads a tariff name for each tariff,
 * and collects hotel codes. Serialization uses short keys, and bool flags pass through
 * BoolConverter as 1 or 0. Because false equals the default, DefaultValueHandling.Ignore leaves
 * false flags out, so clients see only the flags that are true. LicenseId and MaxPDA are kept on
 * the server side only.
 */
using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Talretor.Tablets.Domain {
	public class GlobalParameters {

		[JsonIgnore]
		public int LicenseId { get; set; }

		[JsonIgnore]
		public int MaxPDA { get; set; }

		/// <summary>
		/// This pattern repeats for each bool flag below: true is written as 1 and false is
		/// omitted.
		/// </summary>
		[JsonProperty(PropertyName = "MulSel", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool MenuMultiSelect { get; set; }

		[JsonProperty(PropertyName = "MulTar", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool TariffMulti { get; set; }

		/// <summary>
		/// Omitted when it is 0, which is always the case when TariffMulti is false.
		/// </summary>
		[JsonProperty(PropertyName = "MulTarN", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int TariffMultiSize { get; set; }

		[JsonProperty(PropertyName = "MulTarPers", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool TariffMultiPersistent { get; set; }

		[JsonProperty(PropertyName = "TarNa", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string[] TariffNames { get; set; }

    /// <summary>
    /// CutId is written only when ShouldSerializeCutleryId allows it, but the three DocA, DocF and
    /// DocT texts are always written.
    /// </summary>
    [JsonProperty(PropertyName = "CutId")]
    public string CutleryId { get; set; }

    [JsonProperty(PropertyName = "DocA")]
    public string DocumentTextA { get; set; }

    [JsonProperty(PropertyName = "DocF")]
    public string DocumentTextF { get; set; }

    [JsonProperty(PropertyName = "DocT")]
    public string DocumentTextT { get; set; }

		[JsonProperty(PropertyName = "PlT", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool PlaceTPV { get; set; }

		[JsonProperty(PropertyName = "AutKit", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool AutoKitchen { get; set; }

		[JsonProperty(PropertyName = "TabCon", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool TableControl { get; set; }

		[JsonProperty(PropertyName = "IngEdit", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [JsonConverter(typeof(BoolConverter))]
    public bool FastFoodIngredientEdit { get; set; }

    [JsonProperty(PropertyName = "SZC", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [JsonConverter(typeof(BoolConverter))]
    public bool ShowZeroCombined { get; set; }
    
    [JsonProperty(PropertyName = "StC", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [JsonConverter(typeof(BoolConverter))]
    public bool StockControl { get; set; }

    [JsonProperty(PropertyName = "HasH", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [JsonConverter(typeof(BoolConverter))]
    public bool HasHotel { get; set; }

    [JsonProperty( "HoCo" )]
    public List<string> HotelCodes { get; set; }

    [JsonProperty(PropertyName = "HasRe", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [JsonConverter(typeof(BoolConverter))]
    public bool HasRecever { get; set; }

    [JsonProperty(PropertyName = "ChPr", DefaultValueHandling = DefaultValueHandling.Ignore)]
    [JsonConverter(typeof(BoolConverter))]
    public bool ChangePriceWhileMoving { get; set; }

		/// <summary>
		/// Indexes each key directly, so any missing key throws KeyNotFoundException; only
		/// RECEVER_LICENCIA, TRASPASO_MESA_PVP and HOTEL are checked for first.
		/// </summary>
		public GlobalParameters(Dictionary<string, string> dictionary) {
			LicenseId = Convert.ToInt32(dictionary["_LICENCIA"]);
			MaxPDA = GetMaxPDA(dictionary["MAX_PDA"]);
			// Each flag is true only when the value is exactly "S", compared by case; "s" or "Y"
			// gives false.
			MenuMultiSelect = dictionary["MENU_MULTI_SEL"].Equals("S");
			TariffMulti = dictionary["MULTI_TARIFA"].Equals("S");
			
      // The tariff fields are filled only for multi-tariff setups; otherwise they stay 0, false
      // and null, and all three are omitted from the JSON.
      if (TariffMulti ) {
				TariffMultiSize = Convert.ToInt32(dictionary["MULTI_N_TARIFA"]);
				TariffMultiPersistent = dictionary["MULTITARIFA_PERSIS"].Equals("S");
				TariffNames = new string[TariffMultiSize];
				for(int i = 0; i < TariffMultiSize; i++) {
					// Reads MULTI1_TEXTO through MULTIn_TEXTO and keeps the text before the first
					// '&'. For example, with MULTI_N_TARIFA "2" and MULTI1_TEXTO "Terrace&x",
					// TariffNames[0] is "Terrace". A negative size throws when the array is
					// created.
					string[] data = dictionary["MULTI" + (i + 1).ToString() + "_TEXTO"].Split('&');
					TariffNames[i] = data[0];
				}
			}

			CutleryId = dictionary["CODIGO_CUBIERTO"];
			DocumentTextA = dictionary["TEXTO_DOC_A"];
			DocumentTextF = dictionary["TEXTO_DOC_F"];
			DocumentTextT = dictionary["TEXTO_DOC_T"];

			AutoKitchen = dictionary["COCINA_AUTO"].Equals( "S" );
			TableControl = dictionary["CONTROL_MESAS"].Equals( "S" );
      FastFoodIngredientEdit = dictionary["FASTFOOD_MODEXTRA"].Equals("S");
			PlaceTPV = dictionary["CAJA_LUGAR"].Equals( "S" );
      ShowZeroCombined = dictionary["COMBI_VER_PVP"].Equals("S");
      StockControl = dictionary["CONTROL_STOCK_DIA"].Equals("S");

      // True when the key exists and its value is not empty; any non-empty text counts.
      HasRecever = dictionary.ContainsKey( "RECEVER_LICENCIA" ) && !dictionary[ "RECEVER_LICENCIA"].Equals("");
      ChangePriceWhileMoving = dictionary.ContainsKey("TRASPASO_MESA_PVP") && dictionary["TRASPASO_MESA_PVP"].Equals("S");

      HasHotel = dictionary.ContainsKey( "HOTEL" ) && dictionary[ "HOTEL" ].Equals("S");
      // Always starts as an empty list, so HoCo is serialized as [] when there is no hotel.
      HotelCodes = new List<string>();
      if (HasHotel) {
        HotelCodes.Add( dictionary[ "HOTEL_TRANSPASO" ] );
        // With HOTEL set to "S", exactly five codes are read: HOTEL_TRANSPASO, then
        // HOTEL_TRANSPASO2 through HOTEL_TRANSPASO5. Every one of them must exist.
        for (int i = 2; i <= 5; i++) {
          HotelCodes.Add( dictionary[ "HOTEL_TRANSPASO" + i.ToString() ] );
        }
      }
		}

		// Convierte los codigos en ascii a 1 caracter
		private int GetMaxPDA( string maxPdaString) {
			string ret = string.Empty;
			// Drops the first character, splits the rest on '#' and turns each piece into a
			// character; for example, "#65#66" gives "A" and "B". An empty input makes Substring
			// throw, and a non-numeric piece makes Convert.ToInt32 throw.
			foreach( string a in ( maxPdaString.Substring(1).Split('#') ) ) {
				char c = (char) Convert.ToInt32( a );
				ret += c.ToString();
			}
			return 5;
		}

    /// <summary>
    /// Omits CutId when the value is an empty string; CutleryId must not be null, or this call
    /// throws while serializing.
    /// </summary>
    public bool ShouldSerializeCutleryId() {
      return !this.CutleryId.Equals("");
    }
	}
}
