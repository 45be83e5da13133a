/*
 * Holds a calificator's numeric id and its description, which is serialized under the short JSON
 * key D, plus three static type codes.
 */
using Newtonsoft.Json;

namespace Talretor.Tablets.Domain {
  public class Calificator {
    public static int TYPE_FOOD = 1;
    public static int TYPE_DRINK = 2;
    public static int TYPE_OTHER = 3;

    public int Id { get; set; }
    [JsonProperty( "D" )]
    public string Description { get; set; }
  }
}
