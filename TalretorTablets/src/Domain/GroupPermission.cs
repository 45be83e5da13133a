using Talretor.Tablets.Json;
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class GroupPermission {
		[JsonProperty(PropertyName = "P", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool Permitted { get; set; }

    [JsonIgnore]
		public string[] Password { get; set;  }

    [JsonProperty(PropertyName = "R", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool PasswordRequired { get; set; }

		public static string GetPermissionId( string id ) {
			switch( id ) {
				case "C_B_LINEA":return "Del";
				case "C_M_CANT": return "EdQ";
				case "NUEVO_PVP": return "EdP";
				case "DESCUENTO": return "Dic";
				case "C_INVITA": return "Tr";
				case "TRAS_MESA": return "Mo";
        case "B_LINEA_C":return "DelK";
        case "B_LINEA_I":return "DelP";
			}
			return null;
		}
	}
}
