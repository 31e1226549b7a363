// Stand-in for the Unity editor's scene and prefab data: builds objects, sets serialized fields, wires inspector calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Most builders here return what they create, so calls can nest, as in Set(x, "field", Text(...)).
/// </summary>
static class B
{
	/// <summary>
	/// Caches keyed by asset name, so asking twice for one name yields the same Sprite or AudioClip
	/// instance; HostProgram.Boot clears both before each build.
	/// </summary>
	public static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
	public static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

	/// <summary>
	/// On a miss the sprite is made by Host.Sprite and stored in the same expression, so later
	/// calls with that name skip creation.
	/// </summary>
	public static Sprite Spr(string name) => Sprites.TryGetValue(name, out var s) ? s : Sprites[name] = Host.Sprite(name);
	/// <summary>
	/// The length counts only on the first request for a name: Sfx("title", 5f) after Sfx("title",
	/// 120f) returns the first clip.
	/// </summary>
	public static AudioClip Sfx(string name, float length = 1f) => Clips.TryGetValue(name, out var c) ? c : Clips[name] = Host.AudioClip(name, length);

	public static GameObject Go(string name, Transform parent, bool active = true, bool rect = true)
	{
		var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		// The object is deactivated before parenting, so it is never active under the parent.
		if (!active) go.SetActive(false);
		// Passing false keeps the local position, rotation and scale instead of the world
		// placement.
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static GameObject Go(string name, Transform parent, float w, float h, float x = 0, float y = 0, bool active = true)
	{
		var go = Go(name, parent, active);
		var rt = (RectTransform)go.transform;
		// Go("X", p, 1920, 1080) gives a 1920 by 1080 rect at anchored position 0,0, the size
		// HostProgram.BlocksScreen tests for.
		rt.sizeDelta = new Vector2(w, h);
		rt.anchoredPosition = new Vector2(x, y);
		return go;
	}

	public static T Add<T>(string name, Transform parent, bool active = true) where T : Component => Go(name, parent, active).AddComponent<T>();

	public static T Set<T>(T target, string field, object value)
	{
		// The loop walks up through the base types, because GetField with DeclaredOnly does not
		// return private fields declared on a base class.
		for (var t = target.GetType(); t != null; t = t.BaseType)
		{
			// The second lookup covers auto-properties, whose backing field is named
			// "<Name>k__BackingField".
			var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				?? t.GetField("<" + field + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f == null) continue;
			// A Component passed for a GameObject or Transform field becomes its gameObject or
			// transform, so callers can hand over whatever component they hold.
			if (f.FieldType == typeof(GameObject) && value is Component c) value = c.gameObject;
			else if (typeof(Transform).IsAssignableFrom(f.FieldType) && value is Component tc) value = tc.transform;
			f.SetValue(target, value);
			return target;
		}
		// This is reached only when no type in the chain declares the name, so a wrong field name
		// throws at build time instead of leaving a field unset.
		throw new MissingFieldException(target.GetType().Name, field);
	}

	public static TextMeshProUGUI Text(string name, Transform parent, string text = "", bool active = true)
	{
		var t = Add<TextMeshProUGUI>(name, parent, active);
		t.text = text;
		return t;
	}

	public static Image Img(string name, Transform parent, string sprite = null, bool active = true)
	{
		var i = Add<Image>(name, parent, active);
		if (sprite != null) i.sprite = Spr(sprite);
		return i;
	}

	public static Button Btn(string name, Transform parent, UnityAction call = null, string label = null, bool active = true)
	{
		var go = Go(name, parent, active);
		go.AddComponent<Image>();
		var b = go.AddComponent<Button>();
		// The label is the button's only child, which lets HostProgram.Tree print its text on the
		// button's own line.
		if (label != null) Text(name + "Label", go.transform, label);
		if (call != null) Host.AddPersistentListener(b.onClick, call);
		return b;
	}

	public static Toggle Tog(string name, Transform parent, string label = null)
	{
		var go = Go(name, parent);
		go.AddComponent<Image>();
		if (label != null) Text(name + "Label", go.transform, label);
		return go.AddComponent<Toggle>();
	}

	public static Slider Sld(string name, Transform parent, string label = null)
	{
		var go = Go(name, parent);
		if (label != null) Text(name + "Label", go.transform, label);
		return go.AddComponent<Slider>();
	}

	public static TMP_Dropdown Drop(string name, Transform parent) => Add<TMP_Dropdown>(name, parent);

	public static TMP_InputField Input(string name, Transform parent) => Add<TMP_InputField>(name, parent);

	public static CanvasGroup Group(string name, Transform parent, bool active = true) => Add<CanvasGroup>(name, parent, active);

	// an inspector call with an argument: Unity keeps (target, method, argument) with the event, so do we
	public static void Wire(UnityEventBase e, GameObject owner, UnityEngine.Object target, string method, object arg = null)
	{
		// The InspectorCall holding target, method and argument sits on owner, and its Invoke is
		// the listener, so the method is looked up by reflection each time the event fires.
		var call = owner.AddComponent<InspectorCall>();
		call.target = target;
		call.method = method;
		call.hasArgument = arg != null;
		// Unity objects are kept as references; any other argument becomes invariant-culture text,
		// so 2.5f is stored as "2.5" and converted back on invoke.
		if (arg is UnityEngine.Object o) call.objectArgument = o;
		else if (arg != null) call.stringArgument = Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
		// Each event type gets the Invoke overload matching its parameter; the int and
		// BaseEventData overloads drop the event's value.
		if (e is UnityEvent ev) Host.AddPersistentListener(ev, call.Invoke);
		else if (e is UnityEvent<int> ei) Host.AddPersistentListener(ei, call.Invoke);
		else if (e is UnityEvent<BaseEventData> ed) Host.AddPersistentListener(ed, call.Invoke);
	}

	// a full-screen screen: its backdrop image stops the pointer for all drawn under it
	public static GameObject Screen(string name, Transform parent)
	{
		// The size and the enabled Image pass HostProgram.BlocksScreen, so this screen hides
		// everything drawn before it on its canvas from clicks.
		var go = Go(name, parent, 1920, 1080);
		go.AddComponent<Image>();
		return go;
	}

	public static SimpleSpriteAnimator Anim(string name, Transform parent, bool rect, params string[] clips)
	{
		var go = Go(name, parent, rect: rect);
		var sr = go.AddComponent<SpriteRenderer>();
		var a = go.AddComponent<SimpleSpriteAnimator>();
		var list = new List<SimpleSpriteAnimator.SpriteAnimation>();
		// Each clip gets two frames named after the object and the clip: Anim("Hand", ...,
		// "Punch") uses "Hand_Punch_0" and "Hand_Punch_1", at 12 frames a second.
		foreach (var c in clips)
			list.Add(new SimpleSpriteAnimator.SpriteAnimation { Name = c, FPS = 12, Sprites = new List<Sprite> { Spr(name + "_" + c + "_0"), Spr(name + "_" + c + "_1") } });
		Set(a, "image", sr);
		Set(a, "animations", list);
		// The first frame of the first clip shows at once; with no clips, list[0] throws.
		sr.sprite = list[0].Sprites[0];
		return a;
	}

	public static GameObject Obj(string name, Transform parent, bool active = true) => Go(name, parent, active, rect: false);

	public static AnimationCurve Curve(params float[] tv)
	{
		// Arguments are time,value pairs, and integer division drops an unpaired trailing value:
		// Curve(0, 0, 0.5f, 1, 1, 0) gives keys (0,0), (0.5,1), (1,0).
		var keys = new Keyframe[tv.Length / 2];
		for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(tv[2 * i], tv[2 * i + 1]);
		return new AnimationCurve(keys);
	}
}

// Stand-in for a persistent call's stored target, method name and argument (Unity serializes these with the event).
public class InspectorCall : MonoBehaviour
{
	public UnityEngine.Object target;
	public string method;
	public bool hasArgument;
	public string stringArgument;
	public UnityEngine.Object objectArgument;

	public void Invoke()
	{
		// The method chosen is the first public instance method with the stored name that takes
		// one parameter if an argument was stored, or none otherwise.
		var m = Array.Find(target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public), x => x.Name == method && x.GetParameters().Length == (hasArgument ? 1 : 0));
		object arg = objectArgument != null ? objectArgument : (object)stringArgument;
		// Text that the parameter type cannot take directly is converted with the invariant
		// culture, so "2.5" becomes 2.5f for a float parameter, while a string parameter takes the
		// text unchanged.
		if (hasArgument && !(arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
			arg = Convert.ChangeType(stringArgument, m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
		m.Invoke(target, hasArgument ? new[] { arg } : new object[0]);
	}

	public void Invoke(int _) => Invoke();
	public void Invoke(BaseEventData _) => Invoke();
}
