/*
 * Maps bools to the numbers 1 and 0 in JSON. When reading, only a token whose text is "1" gives
 * true, so a JSON true token reads as false.
 */
using Newtonsoft.Json;
using System;

namespace Talretor.Tablets.Json {
  public class BoolConverter : JsonConverter {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
      writer.WriteValue( (bool)value ? 1 : 0);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
      return reader.Value.ToString() == "1";
    }

    public override bool CanConvert(Type objectType) {
      return objectType == typeof( bool );
    }
  }
}
