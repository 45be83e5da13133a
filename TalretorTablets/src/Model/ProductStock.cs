/*
 * Pairs a product id with its current stock value.
 */
namespace Talretor.Tablets.Model {
  public class ProductStock {
    public string Id { get; set; }
    public double Stock { get; set; }
  }
}
