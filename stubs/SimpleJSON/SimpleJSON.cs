// Stand-in for SimpleJSON: nodes over System.Text.Json, which does the parsing.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public class JSONNode
	{
		internal readonly JsonNode m_node;

		internal JSONNode(JsonNode node) { m_node = node; }

		internal static JSONNode Wrap(JsonNode node) { return node is JsonObject ? new JSONObject(node) : new JSONNode(node); }

		public static JSONNode Parse(string aJSON) { return Wrap(JsonNode.Parse(aJSON)); }

		public JSONObject AsObject { get { return this as JSONObject; } }

		public int AsInt
		{
			get
			{
				double d;
				JsonValue v = m_node as JsonValue;
				if (v == null) return 0;
				string s = v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
				return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			JsonObject o = m_node as JsonObject;
			// A JSON array enumerates nothing here, while SimpleJSON's JSONArray enumerates its
			// items under empty keys.
			if (o == null) yield break;
			foreach (KeyValuePair<string, JsonNode> pair in o) yield return new KeyValuePair<string, JSONNode>(pair.Key, Wrap(pair.Value));
		}
	}

	public class JSONObject : JSONNode
	{
		internal JSONObject(JsonNode node) : base(node) { }
	}
}
