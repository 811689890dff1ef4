// Stands in for the maker's MassText (the game's texts by id, from Resources/texts.json).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class MassText
{
	static Dictionary<string, string> texts_;

	/// <summary>
	/// The text for _id; an unknown id returns the id.
	/// </summary>
	public static string Text(string _id)
	{
		if (texts_ == null)
		{
			TextAsset textAsset = (TextAsset)Resources.Load("texts", typeof(TextAsset));
			texts_ = JsonSerializer.Deserialize<Dictionary<string, string>>(textAsset.text);
		}
		string text;
		return texts_.TryGetValue(_id, out text) ? text : _id;
	}
}
