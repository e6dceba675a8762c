// Stand-in for SimpleJSON: a small JSON tree for the web save code; reading and writing JSON text are System.Text.Json's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        // Null or empty text gives null; text that is not JSON throws JsonException.
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            using (var doc = JsonDocument.Parse(text))
            {
                return From(doc.RootElement);
            }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    foreach (var p in e.EnumerateObject())
                    {
                        obj.Add(p.Name, From(p.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (var item in e.EnumerateArray())
                    {
                        arr.Add(From(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                case JsonValueKind.Null:
                    return new JSONData(null, JSONData.Kind.Null);
                default:
                    return new JSONData(e.GetRawText(), JSONData.Kind.Literal);
            }
        }
    }

    public abstract class JSONNode
    {
        static readonly JsonSerializerOptions escaping = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public virtual string Value => string.Empty;
        public virtual JSONNode this[string key] => JSONData.Missing();

        public virtual void Add(string key, JSONNode item) { }
        public void Add(JSONNode item) => Add(null, item);

        /// <summary>
        /// Goes through AsDouble and truncates, so "2.7" gives 2 and text that is not a number
        /// gives 0; SimpleJSON's AsInt parses the text as an integer and gives 0 for "2.7".
        /// </summary>
        public int AsInt => (int)AsDouble;
        public double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        /// <summary>
        /// Text that is neither true nor false counts by its number here, so "0" and "abc" give
        /// false; SimpleJSON gives true for any non-empty text.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out var b) ? b : AsDouble != 0;
        // A node that is not an array or object reads as an empty one, as a missing part would.
        public JSONArray AsArray => this as JSONArray ?? new JSONArray();
        public JSONClass AsObject => this as JSONClass ?? new JSONClass();

        public static implicit operator JSONNode(string s) => new JSONData(s);

        public override string ToString() => ToJsonNode()?.ToJsonString(escaping) ?? "null";

        internal abstract JsonNode ToJsonNode();
    }

    public class JSONData : JSONNode
    {
        internal enum Kind { String, Literal, Null, Missing }

        readonly Kind kind;
        readonly string value;

        public JSONData(string value) : this(value, value == null ? Kind.Null : Kind.String) { }

        internal JSONData(string value, Kind kind)
        {
            this.value = value;
            this.kind = kind;
        }

        internal static JSONData Missing() => new JSONData(null, Kind.Missing);

        // A JSON null reads as "null"; a missing key as "".
        public override string Value => kind == Kind.Null ? "null" : value ?? string.Empty;

        internal override JsonNode ToJsonNode() =>
            kind == Kind.String ? JsonValue.Create(value) : kind == Kind.Literal ? JsonNode.Parse(value) : null;
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override void Add(string key, JSONNode item) => items.Add(item ?? new JSONData(null));

        public IEnumerator<JSONNode> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override JsonNode ToJsonNode() => new JsonArray(items.Select(i => i.ToJsonNode()).ToArray());
    }

    public class JSONClass : JSONNode
    {
        readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key] => key != null && items.TryGetValue(key, out var node) ? node : JSONData.Missing();

        public override void Add(string key, JSONNode item) => items[key ?? Guid.NewGuid().ToString()] = item ?? new JSONData(null);

        public bool TryGetValue(string key, out JSONNode node) => items.TryGetValue(key, out node);

        internal override JsonNode ToJsonNode() =>
            new JsonObject(items.Select(pair => KeyValuePair.Create(pair.Key, pair.Value.ToJsonNode())));
    }
}
