/*
 * Boot reads the settings and the data file, builds every prefab, registers a builder for each
 * scene and loads the first scene. Main then passes each input line to Command and writes its
 * output, stopping on quit, at the end of input, or when the game asks to quit. Objects are built
 * in two passes: Build makes objects and components, then Configure sets field values, so that
 * name references can reach objects built later. The static fields are shared by all methods.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

// The start: does what Unity's player and the missing scene files did. It builds the prefabs and scenes that
// Resources/GameData.json describes, then runs the player loop on typed commands (key, click, tap, swipe, type, wait, screen, quit).
public static class GameStart
{
	/// <summary>
	/// The parsed data root. Scene builders read their parts from it when a scene loads.
	/// </summary>
	static JsonElement data;
	static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	/// <summary>
	/// Filled on the first FindType call and kept afterwards.
	/// </summary>
	static Dictionary<string, Type> types;
	/// <summary>
	/// Substituted for "{server}" in every string field Convert sets.
	/// </summary>
	static string server = "";

	public static void Main(string[] args)
	{
		Boot(args);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string output = Command(line);
			if (output == null)
			{
				break;
			}
			Console.Write(output);
			if (EnginePlayer.QuitRequested)
			{
				break;
			}
		}
	}

	// Settings: --server URL (the game's web services), --prefs FILE (PlayerPrefs); or FENVIZO_SERVER / FENVIZO_PREFS.
	public static void Boot(string[] args)
	{
		// The invariant culture makes number text the same on any machine's locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		server = Environment.GetEnvironmentVariable("FENVIZO_SERVER") ?? "";
		string prefsFile = Environment.GetEnvironmentVariable("FENVIZO_PREFS") ?? "fenvizo-prefs.txt";
		// Arguments are read in pairs after the environment variables, so they win. Unknown flags
		// and a trailing unpaired argument are ignored.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--server") server = args[i + 1];
			else if (args[i] == "--prefs") prefsFile = args[i + 1];
		}
		// "x/" and "x" give the same setting.
		server = server.TrimEnd('/');

		EnginePlayer.Reset();
		EnginePlayer.PrefsFile = prefsFile;
		EnginePlayer.DataPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		data = JsonDocument.Parse(File.ReadAllText(Path.Combine(EnginePlayer.DataPath, "GameData.json"))).RootElement;

		// Cleared so a second Boot starts from scratch.
		prefabs.Clear();
		List<KeyValuePair<GameObject, JsonElement>> built = new List<KeyValuePair<GameObject, JsonElement>>();
		foreach (JsonProperty p in data.GetProperty("prefabs").EnumerateObject())
		{
			GameObject prefab = EnginePlayer.NewPrefab(p.Name);
			Build(prefab, p.Value);
			prefabs[p.Name] = prefab;
			built.Add(new KeyValuePair<GameObject, JsonElement>(prefab, p.Value));
		}
		// Fields are set only after every prefab exists, so prefabs can refer to each other.
		Configure(built);

		foreach (JsonProperty scene in data.GetProperty("scenes").EnumerateObject())
		{
			JsonElement roots = scene.Value;
			// Each scene is built only when it loads; roots is a per-iteration copy for the
			// lambda.
			EnginePlayer.RegisterScene(scene.Name, () => BuildScene(roots));
		}
		Application.LoadLevel(data.GetProperty("firstScene").GetString());
		EnginePlayer.Frame();
	}

	// Runs one typed command; returns what it prints, or null on quit.
	public static string Command(string line)
	{
		// Splits the line into the command word and the rest.
		string[] words = line.Trim().Split(new char[] { ' ' }, 2);
		string arg = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0])
		{
			case "":
				return "";
			case "quit":
				return null;
			case "key":
				KeyCode key;
				// Key names are matched case-insensitively.
				if (!Enum.TryParse(arg, true, out key))
				{
					return "unknown key: " + arg + "\n";
				}
				EnginePlayer.PressKey(key);
				EnginePlayer.Frame();
				EnginePlayer.Frame();
				return "";
			case "click":
				Click(arg);
				return "";
			case "tap":
				return Tap(arg);
			case "swipe":
				return Swipe(arg);
			case "type":
				return TypeText(arg);
			case "wait":
				float seconds;
				// Accepts thousands separators in the invariant format.
				if (!float.TryParse(arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seconds))
				{
					return "unknown time: " + arg + "\n";
				}
				EnginePlayer.Run(seconds);
				return "";
			case "screen":
				return ShowScreen();
		}
		return "unknown command: " + line + "\n";
	}

	// The open windows, frontmost first, then the HUDs that are shown.
	static List<MenuController> OpenWindows()
	{
		List<MenuController> windows = new List<MenuController>();
		if (Dir.mm != null && Dir.mm.GetActiveMenus() != null)
		{
			windows.AddRange(Dir.mm.GetActiveMenus());
			windows.Sort((a, b) => b.GetInstanceID().CompareTo(a.GetInstanceID()));
		}
		// HUDs come after the windows, and only while active.
		foreach (MenuController hud in new MenuController[] { Dir.shud, Dir.bhud })
		{
			if (hud != null && hud.gameObject.activeInHierarchy)
			{
				windows.Add(hud);
			}
		}
		return windows;
	}

	// "click Method" presses the window's button wired to Method; "click Method Label" the one on the item that shows Label.
	static void Click(string arg)
	{
		string[] words = arg.Split(new char[] { ' ' }, 2);
		foreach (MenuController window in OpenWindows())
		{
			foreach (MonoBehaviour target in window.GetComponentsInChildren<MonoBehaviour>())
			{
				// Only a public, parameterless instance method matches.
				MethodInfo method = target.GetType().GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
				// With a label, the component's own or child Text must match it exactly.
				if (method != null && (words.Length == 1 || Array.Exists(target.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == words[1])))
				{
					// The first match in window order wins, then the first in component order.
					method.Invoke(target, null);
					EnginePlayer.Frame();
					return;
				}
			}
		}
		// Without a matching method, the whole argument goes to the GUI click.
		EnginePlayer.ClickGui(arg);
		EnginePlayer.Frame();
		EnginePlayer.Frame();
	}

	// "tap Name" taps the screen where the main camera sees the scene object of that name (a map area, an army).
	static string Tap(string name)
	{
		GameObject target = GameObject.Find(name);
		if (target == null)
		{
			return "no object " + name + "\n";
		}
		Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
		// A z of 0 or below is behind the camera; points outside the screen are refused too.
		if (point.z <= 0 || point.x < 0 || point.x > Screen.width || point.y < 0 || point.y > Screen.height)
		{
			return name + " is not on the screen\n";
		}
		EnginePlayer.Tap(point);
		EnginePlayer.Frame();
		EnginePlayer.Frame();
		EnginePlayer.Frame();
		return "";
	}

	// "swipe X Y DX DY": one finger touches the screen at pixel (X, Y), drags by (DX, DY) over a few frames and lifts.
	static string Swipe(string arg)
	{
		string[] words = arg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// Needs exactly four numbers.
		if (words.Length != 4 || !Array.TrueForAll(words, w => float.TryParse(w, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _)))
		{
			return "swipe X Y DX DY\n";
		}
		float[] v = Array.ConvertAll(words, w => float.Parse(w, CultureInfo.InvariantCulture));
		const int moveFrames = 5;
		EnginePlayer.Swipe(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]), moveFrames);
		// Runs the move frames plus three more.
		for (int i = 0; i < moveFrames + 3; i++)
		{
			EnginePlayer.Frame();
		}
		return "";
	}

	// "type Field Text" types into the frontmost window's input field of that name.
	static string TypeText(string arg)
	{
		string[] words = arg.Split(new char[] { ' ' }, 2);
		foreach (MenuController window in OpenWindows())
		{
			foreach (UnityEngine.UI.InputField field in window.GetComponentsInChildren<UnityEngine.UI.InputField>())
			{
				// Matches the field's GameObject name; the first match in window order gets the
				// text.
				if (field.name == words[0])
				{
					field.text = words.Length > 1 ? words[1] : "";
					EnginePlayer.Frame();
					return "";
				}
			}
		}
		return "no input field " + words[0] + "\n";
	}

	static string ShowScreen()
	{
		StringBuilder sb = new StringBuilder();
		foreach (MenuController window in OpenWindows())
		{
			sb.Append("window ").Append(window.GetType().Name).Append('\n');
			foreach (UnityEngine.UI.Text text in window.GetComponentsInChildren<UnityEngine.UI.Text>())
			{
				if (!string.IsNullOrEmpty(text.text))
				{
					// Newlines become spaces so each text stays on one line; empty texts are
					// skipped.
					sb.Append("  ").Append(text.name).Append(": ").Append(text.text.Replace("\n", " ")).Append('\n');
				}
			}
		}
		List<string> drawn = EnginePlayer.GuiDrawn;
		if (drawn.Count > 0)
		{
			sb.Append("gui ").Append(string.Join(" | ", drawn)).Append('\n');
		}
		return sb.ToString();
	}

	static void BuildScene(JsonElement roots)
	{
		List<KeyValuePair<GameObject, JsonElement>> built = new List<KeyValuePair<GameObject, JsonElement>>();
		foreach (JsonElement spec in roots.EnumerateArray())
		{
			GameObject go = new GameObject(spec.GetProperty("name").GetString());
			// The root stays inactive until its fields are set.
			go.SetActive(false);
			Build(go, spec);
			built.Add(new KeyValuePair<GameObject, JsonElement>(go, spec));
		}
		Configure(built);
		foreach (KeyValuePair<GameObject, JsonElement> root in built)
		{
			JsonElement active;
			// Activated unless its spec says false.
			root.Key.SetActive(!root.Value.TryGetProperty("active", out active) || active.GetBoolean());
		}
	}

	// Makes the object's children and components; the field values come later, when every object exists.
	static void Build(GameObject go, JsonElement spec)
	{
		JsonElement v;
		if (spec.TryGetProperty("tag", out v)) go.tag = v.GetString();
		if (spec.TryGetProperty("layer", out v)) go.layer = LayerMask.NameToLayer(v.GetString());
		if (spec.TryGetProperty("children", out v))
		{
			foreach (JsonElement child in v.EnumerateArray())
			{
				GameObject c = new GameObject(child.GetProperty("name").GetString());
				c.transform.parent = go.transform;
				Build(c, child);
			}
		}
		// after the children: they were attached at the identity, so their own values stay local
		if (spec.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3) Convert(v, typeof(Vector3), go);
		if (spec.TryGetProperty("rotation", out v)) go.transform.localRotation = Quaternion.Euler((Vector3) Convert(v, typeof(Vector3), go));
		if (spec.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3) Convert(v, typeof(Vector3), go);
		if (spec.TryGetProperty("components", out v))
		{
			foreach (JsonElement component in v.EnumerateArray())
			{
				go.AddComponent(FindType(component.GetProperty("type").GetString()));
			}
		}
		// Only children take "active" here; BuildScene activates roots itself.
		if (spec.TryGetProperty("active", out v) && go.transform.parent != null) go.SetActive(v.GetBoolean());
	}

	static void Configure(List<KeyValuePair<GameObject, JsonElement>> built)
	{
		// Fields set to null on purpose, which FillPlaceholders must leave null.
		HashSet<KeyValuePair<Component, FieldInfo>> keepNull = new HashSet<KeyValuePair<Component, FieldInfo>>();
		foreach (KeyValuePair<GameObject, JsonElement> root in built)
		{
			SetFields(root.Key, root.Key, root.Value, keepNull);
		}
		foreach (KeyValuePair<GameObject, JsonElement> root in built)
		{
			EnginePlayer.FillPlaceholders(root.Key, (c, f) => keepNull.Contains(new KeyValuePair<Component, FieldInfo>(c, f)));
		}
	}

	static void SetFields(GameObject root, GameObject go, JsonElement spec, HashSet<KeyValuePair<Component, FieldInfo>> keepNull)
	{
		JsonElement v;
		if (spec.TryGetProperty("children", out v))
		{
			int i = 0;
			foreach (JsonElement child in v.EnumerateArray())
			{
				// Children match their specs by index, in the order Build attached them.
				SetFields(root, go.transform.GetChild(i++).gameObject, child, keepNull);
			}
		}
		if (!spec.TryGetProperty("components", out v))
		{
			return;
		}
		// Maps the nth spec of a type to the nth component of that type: two AudioSource entries
		// take GetComponents()[0], then [1].
		Dictionary<Type, int> seen = new Dictionary<Type, int>();
		foreach (JsonElement cspec in v.EnumerateArray())
		{
			Type type = FindType(cspec.GetProperty("type").GetString());
			int n;
			seen.TryGetValue(type, out n);
			seen[type] = n + 1;
			Component component = go.GetComponents(type)[n];
			foreach (JsonProperty p in cspec.EnumerateObject())
			{
				if (p.Name == "type") continue;
				FieldInfo field = FindField(type, p.Name);
				if (field != null)
				{
					object value = Convert(p.Value, field.FieldType, root);
					field.SetValue(component, value);
					if (value == null) keepNull.Add(new KeyValuePair<Component, FieldInfo>(component, field));
					continue;
				}
				// Properties are the fallback; a name that is neither field nor property throws.
				PropertyInfo property = type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (property == null)
				{
					throw new Exception("GameStart::SetFields - no field " + p.Name + " in " + type.Name);
				}
				property.SetValue(component, Convert(p.Value, property.PropertyType, root));
			}
		}
	}

	static FieldInfo FindField(Type type, string name)
	{
		// Walks base types because GetField doesn't return a base class's private fields.
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo field = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (field != null) return field;
		}
		return null;
	}

	static Type FindType(string name)
	{
		if (types == null)
		{
			types = new Dictionary<string, Type>();
			foreach (Assembly assembly in new Assembly[] { typeof(GameStart).Assembly, typeof(GameObject).Assembly, typeof(iTween).Assembly })
			{
				foreach (Type t in assembly.GetTypes())
				{
					// A short name keeps the first non-nested type found in assembly order; full
					// names always map.
					if (!t.IsNested && !types.ContainsKey(t.Name)) types[t.Name] = t;
					types[t.FullName] = t;
				}
			}
		}
		Type type;
		if (!types.TryGetValue(name, out type))
		{
			throw new Exception("GameStart::FindType - no type " + name);
		}
		return type;
	}

	// Plain JSON to a field's type. "@Name" is a prefab, "#a/b" an object under the same root, "/Name" a scene object;
	// "{server}" in a string is the server setting.
	static object Convert(JsonElement v, Type type, GameObject root)
	{
		if (v.ValueKind == JsonValueKind.Null) return null;
		if (type == typeof(string)) return v.GetString().Replace("{server}", server);
		if (type.IsEnum) return Enum.Parse(type, v.GetString());
		// Numbers pass through double, so 2.7 set on an int becomes 3.
		if (type.IsPrimitive) return System.Convert.ChangeType(v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? (object) v.GetBoolean() : v.GetDouble(), type, CultureInfo.InvariantCulture);
		if (typeof(UnityEngine.Object).IsAssignableFrom(type))
		{
			string s = v.GetString();
			// "#a/b" is a path under root through Transform.Find; any other string goes to
			// GameObject.Find.
			GameObject go = s.StartsWith("@") ? prefabs[s.Substring(1)]
				: s.StartsWith("#") ? root.transform.Find(s.Substring(1)).gameObject
				: GameObject.Find(s);
			if (go == null) throw new Exception("GameStart::Convert - no object " + s);
			// For a component type, the found object's component of that type.
			return type == typeof(GameObject) ? (object) go : go.GetComponent(type);
		}
		if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
		{
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			// Builds a List first and copies it out when an array is needed.
			IList list = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
			foreach (JsonElement e in v.EnumerateArray()) list.Add(Convert(e, element, root));
			if (!type.IsArray) return list;
			Array array = Array.CreateInstance(element, list.Count);
			list.CopyTo(array, 0);
			return array;
		}
		// A struct is boxed once here, so SetValue changes the boxed value that is returned.
		object value = Activator.CreateInstance(type);
		if (v.ValueKind == JsonValueKind.Array)
		{
			// A JSON array fills fields by position: [1, 2, 3] sets x, y, z of a Vector3, or r, g,
			// b of a Color.
			string[] names = type == typeof(Color) ? new string[] { "r", "g", "b", "a" } : new string[] { "x", "y", "z", "w" };
			int i = 0;
			foreach (JsonElement e in v.EnumerateArray()) type.GetField(names[i++]).SetValue(value, (float) e.GetDouble());
			return value;
		}
		// A JSON object sets fields by name, falling back to properties.
		foreach (JsonProperty p in v.EnumerateObject())
		{
			FieldInfo field = FindField(type, p.Name);
			if (field != null) field.SetValue(value, Convert(p.Value, field.FieldType, root));
			else type.GetProperty(p.Name).SetValue(value, Convert(p.Value, type.GetProperty(p.Name).PropertyType, root));
		}
		return value;
	}
}
