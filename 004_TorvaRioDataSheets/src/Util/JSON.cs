using System.Collections;
using System.Text.Json;

namespace TorvaRio.DataSheets.Util {
  /// <summary>
  /// Decodes JSON text into Hashtable (objects), ArrayList (arrays), string, double, bool and null.
  /// </summary>
  class JSON
  {
    /// <summary>
    /// Returns null when the text is not valid JSON.
    /// </summary>
    public static object JsonDecode(string json)
    {
      try {
        using (var document = JsonDocument.Parse(json)) {
          return Decode(document.RootElement);
        }
      } catch (JsonException) {
        return null;
      }
    }

    static object Decode(JsonElement element)
    {
      switch (element.ValueKind) {
        case JsonValueKind.Object:
          var table = new Hashtable();
          foreach (var property in element.EnumerateObject()) {
            table[property.Name] = Decode(property.Value);
          }
          return table;
        case JsonValueKind.Array:
          var list = new ArrayList();
          foreach (var item in element.EnumerateArray()) {
            list.Add(Decode(item));
          }
          return list;
        case JsonValueKind.String:
          return element.GetString();
        case JsonValueKind.Number:
          return element.GetDouble();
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
