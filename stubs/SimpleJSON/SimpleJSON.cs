// Stand-in for SimpleJSON (third-party JSON library): the game only imports the namespace, so this parses through System.Text.Json.
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>
		/// Gives System.Text.Json's JsonNode, not SimpleJSON's own JSONNode type.
		/// </summary>
		public static JsonNode Parse(string aJSON)
		{
			return JsonNode.Parse(aJSON);
		}
	}
}
