// Stand-in for the localization plug-in: keys are looked up in the sheet Resources/Languages/<code>/<sheet>
// (a JSON object of key to text) of the language in PlayerPrefs "LanguageCode" (EN when unset);
// a key with no entry comes back as the key. Get(key) without a sheet reads the "UI" sheet.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class Language
{
	static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();

	static Language()
	{
		EngineLoop.onReset += sheets.Clear;
	}

	static Dictionary<string, string> sheet(string name)
	{
		string code = PlayerPrefs.GetString("LanguageCode");
		string path = "Languages/" + (code == "" ? "EN" : code) + "/" + name;
		Dictionary<string, string> d;
		if (!sheets.TryGetValue(path, out d))
		{
			TextAsset asset = Resources.Load<TextAsset>(path);
			d = asset != null && !string.IsNullOrEmpty(asset.text) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
			sheets[path] = d;
		}
		return d;
	}

	public static string Get(string key)
	{
		return Get(key, "UI");
	}

	public static string Get(string key, string sheetName)
	{
		string text;
		return key != null && sheet(sheetName).TryGetValue(key, out text) ? text : key;
	}

	public static bool HasKey(string key, string sheetName)
	{
		return key != null && sheet(sheetName).ContainsKey(key);
	}

	public static bool Contains(string key, string sheetName)
	{
		return HasKey(key, sheetName);
	}
}
