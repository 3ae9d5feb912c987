using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key, read from a tab-separated table: a title line, then one row a key with
/// its line in each language (French, then English). PlayerPrefs "Language" selects the column.
/// </summary>
public class Localization
{
	private Dictionary<string, string[]> lines = new Dictionary<string, string[]>();

	public void LoadFromString(string localizationString)
	{
		List<string> rows = new List<string>(localizationString.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
		rows.RemoveAt(0);	// removes title line

		foreach (string row in rows)
		{
			string[] fields = row.Split('\t');
			string key = fields[0].Trim();
			if (key != string.Empty && !lines.ContainsKey(key))
				lines.Add(key, fields);
			else if (key != string.Empty)
				Debug.LogError("Localization key already exists : " + key);
		}
	}

	/// <summary>
	/// The line in the selected language, else in the first one; an unknown key gives the key.
	/// </summary>
	public string GetLine(string key)
	{
		string[] fields;
		if (key == null || !lines.TryGetValue(key, out fields))
			return key;

		int column = PlayerPrefs.GetInt("Language") + 1;
		return column < fields.Length && fields[column] != string.Empty ? fields[column] : fields.Length > 1 ? fields[1] : string.Empty;
	}
}
