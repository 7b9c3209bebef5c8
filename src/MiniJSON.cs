/*
 * Turns JSON text into a tree of Hashtable, ArrayList and plain values by walking a parsed
 * JsonDocument recursively, and turns objects back into JSON text with JsonSerializer.
 */
using System.Collections;
using System.Linq;
using System.Text.Json;

namespace XUtil
{
	/// <summary>
	/// JSON as Hashtable, ArrayList, string, long or double, bool and null.
	/// </summary>
	public static class MiniJSON
	{
		#region FUNCTIONS

		/// <summary>
		/// Returns null for text that is not JSON.
		/// </summary>
		public static object jsonDecode(string json)
		{
			try
			{
				// to_object copies every value out, so the tree stays valid after the document is
				// disposed.
				using (JsonDocument document = JsonDocument.Parse(json))
					return to_object(document.RootElement);
			}
			catch (JsonException)
			{
				// Malformed text ends as null, which cannot be told apart from the JSON literal
				// null.
				return null;
			}
		}

		public static string jsonEncode(object json)
		{
			return JsonSerializer.Serialize(json);
		}

		static object to_object(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in element.EnumerateObject())
					table[property.Name] = to_object(property.Value);
				return table;
			case JsonValueKind.Array:
				return new ArrayList(element.EnumerateArray().Select(to_object).ToArray());
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long number;
				// Whole numbers within Int64 become long and others double: 42 gives 42L, while
				// 1.5 and 1e20 give double.
				if (element.TryGetInt64(out number))
					return number;
				return element.GetDouble();
			case JsonValueKind.True:
			case JsonValueKind.False:
				return element.GetBoolean();
			default:
				return null;
			}
		}

		#endregion
	}
}
