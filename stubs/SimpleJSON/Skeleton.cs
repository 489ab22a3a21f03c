// Stands in for SimpleJSON: first declarations; the SimpleJSON stand-in files fill them.
namespace SimpleJSON
{
	public partial class JSONNode { }
	public partial class JSONArray : JSONNode { }
	public partial class JSONClass : JSONNode { }
	public partial class JSONObject : JSONNode { }
	public partial class JSONNumber : JSONNode { }
	public static partial class JSON { }
}
