// Replacement for JsonFx's reader (JsonFx is not served by NuGet): hands the parsing on to
// System.Text.Json and gives back the types that JsonFx gives.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays of objects Dictionary&lt;string, object&gt;[],
		/// other arrays object[], whole numbers int and other numbers double.
		/// </summary>
		public static T Deserialize<T>(string value)
		{
			using(JsonDocument doc = JsonDocument.Parse(value))
			{
				return (T)Convert(doc.RootElement);
			}
		}

		static object Convert(JsonElement element)
		{
			switch(element.ValueKind)
			{
				case JsonValueKind.Object:
					return element.EnumerateObject().ToDictionary(property => property.Name, property => Convert(property.Value));

				case JsonValueKind.Array:
					object[] items = element.EnumerateArray().Select(Convert).ToArray();
					if(items.All(item => item is Dictionary<string, object>))
					{
						return items.Cast<Dictionary<string, object>>().ToArray();
					}
					return items;

				case JsonValueKind.Number:
					int whole;
					return element.TryGetInt32(out whole) ? (object)whole : element.GetDouble();

				case JsonValueKind.String:
					return element.GetString();

				case JsonValueKind.True:
				case JsonValueKind.False:
					return element.GetBoolean();

				default:
					return null;
			}
		}
	}
}
