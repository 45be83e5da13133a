/*
 * Holds a hotel room's id, its occupied flag and three name fields.
 */
namespace Talretor.Tablets.Model.Hotel {
  public class HotelRoom {
    public int Id { get; set; }
    public bool Occupied { get; set; }
    public string Name1 { get; set; }
    public string Name2 { get; set; }
    public string Name3 { get; set; }
  }
}
