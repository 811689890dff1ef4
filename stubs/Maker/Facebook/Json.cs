// Stands in for the Facebook SDK's MiniJSON, handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	/// <summary>
	/// Parses with System.Text.Json and rebuilds the tree recursively into plain values; Serialize
	/// passes objects straight to JsonSerializer with default options.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool or null; null on bad text.
		/// </summary>
		public static object Deserialize(string _json)
		{
			if (_json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(_json))
				{
					return ToObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object _obj)
		{
			return JsonSerializer.Serialize(_obj);
		}

		static object ToObject(JsonElement _element)
		{
			switch (_element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JsonProperty property in _element.EnumerateObject())
					{
						dictionary[property.Name] = ToObject(property.Value);
					}
					return dictionary;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in _element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return _element.GetString();
				case JsonValueKind.Number:
					long number;
					if (_element.TryGetInt64(out number))
					{
						return number;
					}
					return _element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
