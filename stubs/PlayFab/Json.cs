// Stand-in for the PlayFab SDK's JSON helpers (PlayFab.Json: SimpleJson), parsing through System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
    }

    public class JsonArray : List<object>
    {
    }

    public static class PlayFabSimpleJson
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        // Objects become JsonObject, arrays JsonArray, integers long, other numbers double.
        public static object DeserializeObject(string json)
        {
            // Bad input throws System.Text.Json's JsonException here, where SimpleJson's
            // DeserializeObject throws a SerializationException.
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return Convert(doc.RootElement);
            }
        }

        public static bool TryDeserializeObject(string json, out object obj)
        {
            try
            {
                obj = DeserializeObject(json);
                return true;
            }
            catch (Exception)
            {
                obj = null;
                return false;
            }
        }

        public static string SerializeObject(object json)
        {
            return JsonSerializer.Serialize(json, json == null ? typeof(object) : json.GetType(), _options);
        }

        private static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj[p.Name] = Convert(p.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JsonArray arr = new JsonArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        arr.Add(Convert(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return e.GetDouble();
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
