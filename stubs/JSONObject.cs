// Replacement for the JSONObject class of the JSON library that the launcher was written against, with
// only the members MainWindow calls; Newtonsoft.Json does the parsing.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public class JSONObject
{
	private readonly JToken token;

	public JSONObject(string json) : this(JToken.Parse(json))
	{
	}

	private JSONObject(JToken token)
	{
		this.token = token;
	}

	/// <summary>An array's elements, or an object's field values.</summary>
	public List<JSONObject> list
	{
		get
		{
			IEnumerable<JToken> items = token is JObject obj ? obj.PropertyValues() : token.Children();
			return items.Select(item => new JSONObject(item)).ToList();
		}
	}

	public int Count
	{
		get { return token.Count(); }
	}

	/// <summary>A string's value; null for anything else.</summary>
	public string str
	{
		get { return token.Type == JTokenType.String ? (string)token : null; }
	}

	public JSONObject this[string name]
	{
		get { return GetField(name); }
	}

	public bool HasField(string name)
	{
		return token is JObject obj && obj.ContainsKey(name);
	}

	public JSONObject GetField(string name)
	{
		return token is JObject obj && obj.TryGetValue(name, out JToken field) ? new JSONObject(field) : null;
	}

	public Dictionary<string, string> ToDictionary()
	{
		return token.Children<JProperty>().ToDictionary(field => field.Name, field => field.Value.ToString());
	}
}
