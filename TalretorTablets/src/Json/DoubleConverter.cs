/*
 * Writes doubles and nullable doubles without a trailing ".0" when the value is whole.
 */
using Newtonsoft.Json;
using System;

namespace Talretor.Tablets.Json {
	public class DoubleConverter : JsonConverter {
		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {

      double p;
      // A boxed double also matches double?, so every non-null value takes this branch.
      if( value is double? ) {
        double? nullValue = (double?)value;
        p = nullValue.HasValue ? nullValue.Value : 0.0;
      } else {
        p = (double)value;
      }

			// Compares against p, but the conversion uses the original boxed value. For example,
			// 4.0 is written as 4 and 4.25 as 4.25. WriteRawValue emits the text as it is, without
			// validation.
			if( p == Math.Truncate( p ) ) {
        writer.WriteRawValue(JsonConvert.ToString(Convert.ToInt64(value)));
			} else {
        writer.WriteRawValue(JsonConvert.ToString(value));
      }
		}

		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
			return 0.0;
		}

		public override bool CanConvert( Type objectType ) {
      return objectType == typeof( double ) || objectType == typeof( double? );
		}
	}
}
