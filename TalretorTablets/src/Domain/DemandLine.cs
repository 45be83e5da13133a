/*
 * Pairs an integer id with a double quantity.
 */
namespace Talretor.Tablets.Domain {
	public class DemandLine {
		public int Id { get; set; }
		public double Quantity { get; set; }
	}
}
