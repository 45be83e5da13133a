/*
 * Describes whether an operator group may perform an action and whether that action needs a
 * password. The password values themselves are never serialized. GetPermissionId translates
 * configuration codes into the permission ids used elsewhere.
 */
using Talretor.Tablets.Json;
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
	public class GroupPermission {
		/// <summary>
		/// Written as 1 when true and omitted when false, through BoolConverter and the
		/// default-value rule.
		/// </summary>
		[JsonProperty(PropertyName = "P", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool Permitted { get; set; }

    [JsonIgnore]
		public string[] Password { get; set;  }

    [JsonProperty(PropertyName = "R", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(BoolConverter))]
		public bool PasswordRequired { get; set; }

		/// <summary>
		/// Matches the code exactly and by case; any code not listed, including null, returns null,
		/// so callers must handle a null permission id.
		/// </summary>
		public static string GetPermissionId( string id ) {
			switch( id ) {
				case "C_B_LINEA":return Constants.PERM_STR_DELETE_LINE;
				case "C_M_CANT": return Constants.PERM_STR_EDIT_QUANTITY;
				case "NUEVO_PVP": return Constants.PERM_STR_EDIT_PRICE;
				case "DESCUENTO": return Constants.PERM_STR_DISCOUNT;
				case "C_INVITA": return Constants.PERM_STR_TREAT;
				case "TRAS_MESA": return Constants.PERM_STR_MOVE_LINE;
        case "B_LINEA_C":return Constants.PERM_STR_DELETE_LINE_KITCHEN;
        case "B_LINEA_I":return Constants.PERM_STR_DELETE_LINE_PRINTED;
			}
			return null;
		}
	}
}
