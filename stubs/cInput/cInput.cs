// Stand-in for the cInput plug-in: named actions bound to a primary and a secondary key (KeyCode names, "None" for
// an empty slot) read through UnityEngine.Input, axes made of two actions, rebinding by scanning the next key
// pressed, and bindings kept in PlayerPrefs ("cInput_<action>" = "primary|secondary").
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	class Binding
	{
		public string name;
		public string[] defaults, keys;
	}

	static readonly List<Binding> bindings = new List<Binding>();
	static readonly Dictionary<string, string[]> axes = new Dictionary<string, string[]>();
	static readonly List<string> forbidden = new List<string>();
	static Binding scanAction;
	static int scanSlot;
	static bool scanArmed, scanEnded;

	public static event Action onInputChange;

	public static bool scanning { get { return scanAction != null; } }
	public static int length { get { return bindings.Count; } }

	static cInput()
	{
		EngineLoop.addFrameCallback(scan);
		EngineLoop.onReset += () => { bindings.Clear(); axes.Clear(); forbidden.Clear(); scanAction = null; scanEnded = false; onInputChange = null; };
	}

	static Binding find(string action)
	{
		return bindings.Find(b => b.name == action);
	}

	static string[] slots(string[] keys)
	{
		return new[] { keys.Length > 0 ? keys[0] : "None", keys.Length > 1 ? keys[1] : "None" };
	}

	static void save(Binding b)
	{
		PlayerPrefs.SetString("cInput_" + b.name, b.keys[0] + "|" + b.keys[1]);
	}

	// The first call defines the action with its default keys, or with the keys saved earlier.
	public static void SetKey(string action, string[] keys)
	{
		Binding b = find(action);
		if (b == null)
		{
			b = new Binding { name = action };
			bindings.Add(b);
			string saved = PlayerPrefs.GetString("cInput_" + action);
			if (saved != "") b.keys = saved.Split('|');
		}
		b.defaults = slots(keys);
		if (b.keys == null) b.keys = (string[])b.defaults.Clone();
	}

	// actions: the negative action, then the positive one.
	public static void SetAxis(string axis, string[] actions)
	{
		axes[axis] = actions;
	}

	public static void ForbidKey(string key)
	{
		forbidden.Add(key);
	}

	static bool pressed(string key, int mode)
	{
		if (key == "None") return false;
		int button;
		if (key.StartsWith("Mouse") && int.TryParse(key.Substring(5), out button))
			return mode == 0 ? Input.GetMouseButton(button) : mode == 1 ? Input.GetMouseButtonDown(button) : Input.GetMouseButtonUp(button);
		KeyCode code = (KeyCode)Enum.Parse(typeof(KeyCode), key);
		return mode == 0 ? Input.GetKey(code) : mode == 1 ? Input.GetKeyDown(code) : Input.GetKeyUp(code);
	}

	static bool check(string action, int mode)
	{
		Binding b = find(action);
		return b != null && (pressed(b.keys[0], mode) || pressed(b.keys[1], mode));
	}

	public static bool GetKey(string action) { return check(action, 0); }
	public static bool GetKeyDown(string action) { return check(action, 1); }
	public static bool GetKeyUp(string action) { return check(action, 2); }

	public static float GetAxis(string axis)
	{
		string[] a = axes[axis];
		return (GetKey(a[1]) ? 1f : 0f) - (GetKey(a[0]) ? 1f : 0f);
	}

	// which: 0 the action's name, 1 its primary key, 2 its secondary key.
	public static string GetText(string action, int which)
	{
		return text(find(action), which);
	}

	public static string GetText(int index, int which)
	{
		return text(bindings[index], which);
	}

	static string text(Binding b, int which)
	{
		if (b == null) return "None";
		return which == 0 ? b.name : b.keys[which - 1];
	}

	// The next key pressed becomes key `which` (1 or 2) of the action; a forbidden key ends the scan unchanged.
	public static void ChangeKey(string action, int which)
	{
		scanAction = find(action);
		scanSlot = which;
		scanArmed = true;
		scanEnded = false;
	}

	// A scan that took a key ends at the next frame, so this frame's LateUpdate still sees scanning.
	static void scan()
	{
		if (scanEnded) { scanAction = null; scanEnded = false; }
		if (scanAction == null) return;
		// The press that started the scan is not taken as the new key.
		if (scanArmed) { scanArmed = false; return; }
		foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
		{
			string key = code.ToString();
			if (key == "None" || !pressed(key, 1)) continue;
			Binding b = scanAction;
			scanEnded = true;
			if (forbidden.Contains(key)) return;
			b.keys[scanSlot - 1] = key;
			save(b);
			if (onInputChange != null) onInputChange();
			return;
		}
	}

	public static void ResetInputs()
	{
		foreach (Binding b in bindings)
		{
			b.keys = (string[])b.defaults.Clone();
			save(b);
		}
		if (onInputChange != null) onInputChange();
	}
}

// Stand-in for cInput's own key-configuration window (cGUI): only its shown/hidden state; nothing is drawn.
public static class cGUI
{
	public static bool showingGUI;

	public static void ToggleGUI()
	{
		showingGUI = !showingGUI;
	}
}
