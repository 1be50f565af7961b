// Stands in for the SimpleJSON reader kept under GartaNix.SimpleJSON; the parsing is done by System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace GartaNix.SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            return new JSONNode(JsonSerializer.Deserialize<JsonElement>(json));
        }
    }

    /// <summary>
    /// A missing key gives an empty node, which reads as false and 0.
    /// </summary>
    public class JSONNode
    {
        private readonly JsonElement m_element;

        public JSONNode(JsonElement element)
        {
            m_element = element;
        }

        public JSONNode this[string key]
        {
            get
            {
                JsonElement child;
                if (m_element.ValueKind == JsonValueKind.Object && m_element.TryGetProperty(key, out child))
                {
                    return new JSONNode(child);
                }
                return new JSONNode(default(JsonElement));
            }
        }

        public bool ContainsKey(string key)
        {
            JsonElement child;
            return m_element.ValueKind == JsonValueKind.Object && m_element.TryGetProperty(key, out child);
        }

        public IEnumerable<JSONNode> Children
        {
            get
            {
                if (m_element.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty property in m_element.EnumerateObject())
                    {
                        yield return new JSONNode(property.Value);
                    }
                }
                else if (m_element.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in m_element.EnumerateArray())
                    {
                        yield return new JSONNode(item);
                    }
                }
            }
        }

        /// <summary>
        /// true, or a string that reads as true.
        /// </summary>
        public bool AsBool
        {
            get
            {
                bool value;
                // Any other value reads as false here, including a non-empty string that is
                // neither true nor false, which SimpleJSON itself reads as true.
                return m_element.ValueKind == JsonValueKind.True
                    || (m_element.ValueKind == JsonValueKind.String && bool.TryParse(m_element.GetString(), out value) && value);
            }
        }

        /// <summary>
        /// A number, or a string that reads as one.
        /// </summary>
        public int AsInt
        {
            get
            {
                int value;
                if (m_element.ValueKind == JsonValueKind.Number)
                {
                    return (int)m_element.GetDouble();
                }
                // A string is read with int.TryParse here, so "2.5" gives 0, while SimpleJSON
                // parses it as a double and truncates it to 2.
                if (m_element.ValueKind == JsonValueKind.String && int.TryParse(m_element.GetString(), out value))
                {
                    return value;
                }
                return 0;
            }
        }
    }
}
