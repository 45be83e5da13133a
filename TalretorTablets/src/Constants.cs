/*
 * Declares fixed short string codes that name group permissions, one per line, price, quantity,
 * discount or move action, so callers compare against shared literals.
 */
namespace Talretor.Tablets
{
	public class Constants
	{
		// GROUP PERMISSIONS
		public const string PERM_STR_DELETE_LINE			= "Del" ;
		public const string PERM_STR_DELETE_LINE_KITCHEN	= "DelK";
		public const string PERM_STR_DELETE_LINE_PRINTED	= "DelP";
		public const string PERM_STR_EDIT_PRICE				= "EdP" ;
		public const string PERM_STR_EDIT_QUANTITY			= "EdQ" ;
		public const string PERM_STR_DISCOUNT				= "Dic" ;
		public const string PERM_STR_TREAT					= "Tr"  ;
		public const string PERM_STR_MOVE_LINE				= "Mo"  ;
	}
}
