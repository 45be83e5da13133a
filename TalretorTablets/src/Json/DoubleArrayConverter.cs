/*
 * Writes double arrays with whole numbers as integers, so {3.0, 2.5} becomes [3,2.5].
 */
using Newtonsoft.Json;
using System;

namespace Talretor.Tablets.Json {
	public class DoubleArrayConverter : JsonConverter {
		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
			double[] a = (double[])value;
			writer.WriteStartArray();
			foreach( double b in a) {
				// Infinity passes this test because Truncate leaves it unchanged, and
				// Convert.ToInt64 then throws OverflowException; whole values beyond the long
				// range, such as 1e20, throw in the same way.
				if (b == Math.Truncate(b)) {
					writer.WriteValue( Convert.ToInt64( b ) );
				} else {
					writer.WriteValue( b );
				}
			}
			writer.WriteEnd();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			return null;
		}

		public override bool CanConvert(Type objectType) {
			return objectType == typeof(double[]);
		}
	}
}
