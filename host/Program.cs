// The host: plays Unity's part for the game's scripts. Commands, one a line, echoed as "> line":
//   wait [seconds]  (default 1; 60 frames a second)   press KEY | hold KEY | release KEY  (KeyCode names, or "mouse")
//   click NAME      (NAME or a/b/path; "[n]" picks the n-th match, "path/#n" the n-th child; refused under a full-screen screen)   hover NAME   set NAME VALUE   screen   scene NAME   quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	static void Main(string[] args)
	{
		// The first argument names the starting scene, "Splash" if none; commands are read until
		// input ends or Host.QuitRequested is true.
		HostProgram.Boot(args.Length > 0 ? args[0] : "Splash");
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			HostProgram.Command(line);
		}
	}
}

public static class HostProgram
{
	public static string RepoRoot
	{
		get
		{
			// Searches upward from the executable's folder, then from the working folder, for the
			// first directory holding src/Assets; this runs on every access.
			foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "src", "Assets"))) return d.FullName;
			throw new DirectoryNotFoundException("src/Assets not found above " + AppContext.BaseDirectory);
		}
	}

	public static string Asset(string relative) => File.ReadAllText(Path.Combine(RepoRoot, "src", "Assets", relative));

	public static void Boot(string scene = "Splash")
	{
		// The order matters: state is reset and the caches cleared before Prefabs.Build refills
		// them, and prefabs are built before the first scene loads.
		Host.Reset();
		B.Sprites.Clear();
		B.Clips.Clear();
		Scenes.Register();
		Prefabs.Build();
		SceneManager.LoadScene(scene);
	}

	public static void Command(string line)
	{
		line = line.Trim();
		// Blank lines and lines beginning with "#" are skipped without an echo.
		if (line.Length == 0 || line.StartsWith("#")) return;
		Console.WriteLine("> " + line);
		// Only the first space splits, so "set NameInput Mario Rossi" gives cmd "set" and arg
		// "NameInput Mario Rossi".
		var parts = line.Split(new[] { ' ' }, 2);
		string cmd = parts[0], arg = parts.Length > 1 ? parts[1].Trim() : "";
		try
		{
			switch (cmd)
			{
				case "wait": Host.Wait(arg.Length > 0 ? float.Parse(arg, CultureInfo.InvariantCulture) : 1f); break;
				// press takes two frames: key down for one frame, then key up for one.
				case "press": Down(arg); Host.Frame(); Up(arg); Host.Frame(); break;
				case "hold": Down(arg); Host.Frame(); break;
				case "release": Up(arg); Host.Frame(); break;
				case "click": Click(arg); break;
				case "hover": Hover(arg); break;
				case "set": SetValue(arg); break;
				case "screen": Console.Write(Screen()); break;
				case "scene": SceneManager.LoadScene(arg); break;
				case "quit": Application.Quit(); break;
				default: Console.WriteLine("Unknown command: " + cmd); break;
			}
		}
		catch (Exception e)
		{
			// Methods called by reflection wrap their exceptions in TargetInvocationException, so
			// the inner one is printed to show the real error.
			Console.WriteLine("Error: " + (e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e));
		}
	}

	static void Down(string key) { if (key == "mouse") Host.MouseDown(0); else Host.KeyDown(Key(key)); }
	static void Up(string key) { if (key == "mouse") Host.MouseUp(0); else Host.KeyUp(Key(key)); }
	/// <summary>
	/// Case-insensitive, so "space" gives KeyCode.Space; an unknown name throws, and Command
	/// reports it.
	/// </summary>
	static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

	static IEnumerable<(GameObject go, string path)> All(bool activeOnly)
	{
		var stack = new Stack<(Transform, string)>();
		// Roots and children are pushed in reverse so they pop in their own order, giving a
		// depth-first pre-order walk with paths like "Root/Child/Leaf".
		foreach (var r in Host.Roots().Reverse()) stack.Push((r.transform, r.name));
		while (stack.Count > 0)
		{
			var (t, path) = stack.Pop();
			// An inactive object is skipped along with its whole subtree.
			if (activeOnly && !t.gameObject.activeSelf) continue;
			yield return (t.gameObject, path);
			for (int i = t.childCount - 1; i >= 0; i--) stack.Push((t.GetChild(i), path + "/" + t.GetChild(i).name));
		}
	}

	public static GameObject Find(string spec, bool activeOnly)
	{
		int hash = spec.LastIndexOf("/#");
		// "path/#n" finds the parent by recursion, then takes its child at zero-based index n;
		// hash > 0 needs a path before "/#".
		if (hash > 0 && int.TryParse(spec.Substring(hash + 2), out int child))
		{
			var parent = Find(spec.Substring(0, hash), activeOnly);
			if (parent == null || child >= parent.transform.childCount) return null;
			var c = parent.transform.GetChild(child).gameObject;
			return !activeOnly || c.activeSelf ? c : null;
		}
		int index = -1;
		// "NAME[n]" picks the n-th match, zero-based; if n is not a number the brackets stay in
		// the name, and "[-1]" parses but counts as no index.
		if (spec.EndsWith("]") && spec.LastIndexOf('[') > 0)
		{
			int open = spec.LastIndexOf('[');
			if (int.TryParse(spec.Substring(open + 1, spec.Length - open - 2), out index)) spec = spec.Substring(0, open);
			else index = -1;
		}
		// A match is an exact full path or any path ending in "/" plus the spec, so "NewGame"
		// matches "Canvas/TitleScreen/NewGame".
		var matches = All(activeOnly).Where(p => p.path == spec || p.path.EndsWith("/" + spec)).Select(p => p.go).ToList();
		// Without an index, an interactable Selectable is preferred, then any Selectable, then the
		// first match in walk order.
		if (index < 0)
			return matches.FirstOrDefault(g => g.GetComponent<Selectable>() is Selectable s && s.IsInteractable())
				?? matches.FirstOrDefault(g => g.GetComponent<Selectable>() != null) ?? matches.FirstOrDefault();
		return index < matches.Count ? matches[index] : null;
	}

	// each object a full-screen screen drawn after it on its canvas covers, with the topmost such screen: the pointer stops there
	static Dictionary<GameObject, GameObject> Covered()
	{
		// Active objects are visited in reverse walk order, later-drawn first; on each canvas the
		// first blocking object met becomes the top screen, and every later-visited object there
		// maps to it. The screen's own descendants come after it in the walk, so they are met
		// before it and stay uncovered.
		var covered = new Dictionary<GameObject, GameObject>();
		var top = new Dictionary<Canvas, GameObject>();
		foreach (var (go, _) in All(true).Reverse())
		{
			var canvas = go.GetComponentInParent<Canvas>();
			if (canvas == null) continue;
			if (top.TryGetValue(canvas, out var screen)) covered[go] = screen;
			else if (BlocksScreen(go)) top[canvas] = go;
		}
		return covered;
	}

	static bool BlocksScreen(GameObject go)
	{
		// A screen must be a RectTransform at least 1920 by 1080 with an enabled Image, so the 800
		// by 600 HelpPopup never qualifies.
		if (!(go.transform is RectTransform rt) || rt.sizeDelta.x < 1920 || rt.sizeDelta.y < 1080 || !(go.GetComponent<Image>() is Image i) || !i.enabled) return false;
		for (var t = go.transform; t != null; t = t.parent)
			if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && !g.blocksRaycasts) return false;
		return true;
	}

	static GameObject FindOrSay(string spec)
	{
		var go = Find(spec, true);
		// A miss among active objects is checked again among all objects, to tell "hidden" from
		// "not found".
		if (go == null) Console.WriteLine(Find(spec, false) != null ? "Refused: " + spec + " is hidden" : "Not found: " + spec);
		else if (Covered().TryGetValue(go, out var screen)) Console.WriteLine("Refused: " + spec + " is covered by " + screen.name);
		else return go;
		return null;
	}

	static void Click(string spec)
	{
		var go = FindOrSay(spec);
		if (go == null) return;
		var sel = go.GetComponent<Selectable>();
		if (sel != null && !sel.IsInteractable()) { Console.WriteLine("Refused: " + spec + " is not interactable"); return; }
		// A Button fires onClick directly and a Toggle flips; anything else gets OnMouseDown, and
		// one frame runs afterwards.
		if (go.GetComponent<Button>() is Button b) b.onClick.Invoke();
		else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = !t.isOn;
		else go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		Host.Frame();
	}

	/// <summary>
	/// Kept across commands, so the next hover first sends OnMouseExit to this object.
	/// </summary>
	static GameObject hovered;

	// the mouse leaves what it was over and enters NAME
	static void Hover(string spec)
	{
		var go = FindOrSay(spec);
		if (go == null) return;
		if (hovered != null) hovered.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
		hovered = go;
		go.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
		// EventTrigger entries get null event data, which InspectorCall's BaseEventData overload
		// ignores.
		foreach (var t in go.GetComponents<EventTrigger>()) t.OnPointerEnter(null);
		Host.Frame();
	}

	static void SetValue(string arg)
	{
		// The name is everything before the first space, so it cannot contain spaces; the rest,
		// possibly empty, is the value.
		var parts = arg.Split(new[] { ' ' }, 2);
		var go = FindOrSay(parts[0]);
		if (go == null) return;
		string v = parts.Length > 1 ? parts[1] : "";
		var sel = go.GetComponent<Selectable>();
		if (sel != null && !sel.IsInteractable()) { Console.WriteLine("Refused: " + parts[0] + " is not interactable"); return; }
		if (go.GetComponent<Slider>() is Slider s) s.value = float.Parse(v, CultureInfo.InvariantCulture);
		else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = bool.Parse(v);
		else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d) d.value = int.Parse(v);
		else if (go.GetComponent<TMP_InputField>() is TMP_InputField i) i.text = v;
		else { Console.WriteLine("Cannot set " + parts[0]); return; }
		Host.Frame();
	}

	public static string Screen()
	{
		var sb = new StringBuilder();
		sb.AppendLine("[" + SceneManager.GetActiveScene().name + "]");
		var covered = Covered();
		// Only active roots are printed.
		foreach (var r in Host.Roots()) if (r.activeSelf) Tree(sb, r.transform, 0, covered);
		return sb.ToString();
	}

	/// <summary>
	/// Up to two decimals with trailing zeros dropped: 0.666 prints "0.67" and 1 prints "1".
	/// </summary>
	static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

	static void Tree(StringBuilder sb, Transform t, int depth, Dictionary<GameObject, GameObject> covered)
	{
		var go = t.gameObject;
		var sb2 = new StringBuilder(new string(' ', depth * 2) + go.name);
		foreach (var c in go.GetComponents<Component>())
		{
			switch (c)
			{
				case TMP_Text x: if (!string.IsNullOrEmpty(x.text)) sb2.Append(" \"" + x.text.Replace("\n", "\\n") + "\"" + (x.enabled ? "" : " (off)")); break;
				case Image x:
					if (x.sprite != null) sb2.Append(" <" + x.sprite.name + ">" + (x.enabled ? "" : " (off)"));
					// Color appears only when not white, and alpha only below 0.995.
					if (x.color.r < 1f || x.color.g < 1f || x.color.b < 1f) sb2.Append(" rgb=" + F(x.color.r) + "," + F(x.color.g) + "," + F(x.color.b));
					if (x.color.a < 0.995f) sb2.Append(" a=" + F(x.color.a));
					break;
				case RectTransform x:
					if (x.anchoredPosition != Vector2.zero) sb2.Append(" @" + F(x.anchoredPosition.x) + "," + F(x.anchoredPosition.y));
					if (x.localScale.x < 0) sb2.Append(" flipped");
					break;
				case SpriteRenderer x: if (x.sprite != null) sb2.Append(" <" + x.sprite.name + ">"); break;
				case CanvasGroup x: if (x.alpha < 1f || !x.interactable) sb2.Append(" (alpha " + x.alpha.ToString("0.##", CultureInfo.InvariantCulture) + (x.interactable ? "" : ", off") + ")"); break;
				case AudioSource x: if (x.clip != null) sb2.Append(" ♪" + x.clip.name + (x.isPlaying ? " playing" : " stopped") + " vol " + x.volume.ToString("0.##", CultureInfo.InvariantCulture)); break;
				case Slider x: sb2.Append(" [slider " + x.value.ToString("0.##", CultureInfo.InvariantCulture) + "]"); break;
				case Toggle x: sb2.Append(" [toggle " + (x.isOn ? "on" : "off") + (x.IsInteractable() ? "" : ", disabled") + "]"); break;
				case TMP_Dropdown x: sb2.Append(" [dropdown " + x.value + ": " + string.Join(" | ", x.options.Select(o => o.text)) + "]"); break;
				case TMP_InputField x: sb2.Append(" [input \"" + x.text + "\"]"); break;
				case Button x: sb2.Append(x.IsInteractable() ? " [button]" : " [button, disabled]"); break;
			}
		}
		// The covering screen is noted only on Selectables.
		if (go.GetComponent<Selectable>() != null && covered.TryGetValue(go, out var screen)) sb2.Append(" (covered by " + screen.name + ")");
		// A lone active leaf child with a TMP_Text and at most three components counts as a label
		// and goes on this line, so a Btn made with label "Esci" prints as QuitGame [button]
		// "Esci".
		if (t.childCount == 1 && t.GetChild(0).childCount == 0 && t.GetChild(0).gameObject.activeSelf && t.GetChild(0).GetComponent<TMP_Text>() is TMP_Text label && t.GetChild(0).GetComponents<Component>().Length <= 3)
		{
			sb.AppendLine(sb2.ToString() + " \"" + label.text.Replace("\n", "\\n") + "\"");
			return;
		}
		sb.AppendLine(sb2.ToString());
		// A group faded to alpha 0 hides its children from the listing.
		if (go.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha <= 0f) return;
		var groups = new Dictionary<string, int>();
		// Siblings are counted by name, inactive ones included.
		for (int i = 0; i < t.childCount; i++) { var n = t.GetChild(i).name; groups[n] = groups.TryGetValue(n, out var k) ? k + 1 : 1; }
		var shown = new HashSet<string>();
		for (int i = 0; i < t.childCount; i++)
		{
			var ch = t.GetChild(i);
			if (!ch.gameObject.activeSelf) continue;
			// Over 12 siblings with one name print once as "name xN", with N counting inactive
			// ones too: 20 "Tile" children give "Tile x20".
			if (groups[ch.name] > 12)
			{
				if (shown.Add(ch.name)) sb.AppendLine(new string(' ', depth * 2 + 2) + ch.name + " x" + groups[ch.name]);
				continue;
			}
			Tree(sb, ch, depth + 1, covered);
		}
	}
}
