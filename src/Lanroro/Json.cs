using System.Collections.Generic;
using System.Text.Json;

namespace Lanroro
{
	/// <summary>
	/// JSON text to and from plain objects: objects are Dictionary&lt;string, object&gt;, arrays
	/// List&lt;object&gt;, whole numbers int where they fit (else long), other numbers double.
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return Read(document.RootElement);
			}
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject()) dict[property.Name] = Read(property.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray()) list.Add(Read(item));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					int i;
					long l;
					if (element.TryGetInt32(out i)) return i;
					if (element.TryGetInt64(out l)) return l;
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj);
		}
	}
}
