// Stands in for ink's C# runtime (Ink.Runtime): a thin wrapper over the inkjs engine (npm inkjs, embedded ink.js) running in Jint.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace Ink.Runtime
{
	internal static class InkJs
	{
		const string Helpers = @"var __ink = {
	kind: function (v, t) {
		if (v instanceof inkjs.InkList) return [2, Array.from(v, function (e) { var k = JSON.parse(e[0]); return [k.originName, k.itemName, e[1]]; })];
		if (t === undefined || t === null) t = typeof v === 'boolean' ? -1 : typeof v === 'string' ? 3 : typeof v === 'number' ? (Number.isInteger(v) ? 0 : 1) : 9;
		return [t, t === 9 && v != null ? String(v) : v];
	},
	typed: function (s, n, v) { var o = s.state.variablesState.GetVariableWithName(n); return __ink.kind(v, o ? o.valueType : null); },
	make: function (j) { return new inkjs.Story(j); },
	cont: function (s) { return s.Continue(); },
	canContinue: function (s) { return s.canContinue; },
	text: function (s) { return s.currentText; },
	tags: function (s) { return s.currentTags || []; },
	choices: function (s) { return s.currentChoices.map(function (c) { return [c.text, c.index]; }); },
	choose: function (s, i) { s.ChooseChoiceIndex(i); },
	path: function (s, p, r) { s.ChoosePathString(p, r, Array.prototype.slice.call(arguments, 3)); },
	evalFn: function (s, f) { var r = s.EvaluateFunction(f, Array.prototype.slice.call(arguments, 2)); return r == null ? null : __ink.kind(r); },
	observe: function (s, n, cb) { s.ObserveVariable(n, function (name, v) { cb(name, __ink.typed(s, name, v)); }); },
	get: function (s, n) { var v = s.variablesState.$(n); return v == null ? null : __ink.typed(s, n, v); },
	set: function (s, n, v) { s.variablesState.$(n, v); },
	toJson: function (s) { return s.state.ToJson(); },
	loadJson: function (s, j) { s.state.LoadJson(j); },
	reset: function (s) { s.ResetState(); }
};";
		static readonly object Gate = new object();
		static Engine _engine;
		static JsValue _helpers;

		internal static Engine Engine
		{
			get
			{
				if (_engine == null)
				{
					var engine = new Engine();
					using (var reader = new StreamReader(typeof(InkJs).Assembly.GetManifestResourceStream("ink.js")))
						engine.Execute(reader.ReadToEnd());
					engine.Execute(Helpers);
					_helpers = engine.GetValue("__ink");
					_engine = engine;
				}
				return _engine;
			}
		}

		internal static JsValue Call(string fn, params object[] args)
		{
			lock (Gate)
			{
				return Engine.Invoke(_helpers.Get(fn), args);
			}
		}

		internal static object ToCs(JsValue box)
		{
			if (box.IsNull() || box.IsUndefined()) return null;
			var v = box.Get(1);
			switch ((int)box.Get(0).AsNumber())
			{
				case -1: return v.AsBoolean();
				case 0: return (int)v.AsNumber();
				case 1: return (float)v.AsNumber();
				case 2:
					var list = new InkList();
					foreach (var e in v.AsArray())
						list[new InkListItem(e.Get(0).AsString(), e.Get(1).AsString())] = (int)e.Get(2).AsNumber();
					return list;
				default: return v.IsNull() || v.IsUndefined() ? null : v.ToString();
			}
		}
	}

	public class Story
	{
		public delegate void VariableObserver(string variableName, object newValue);

		internal readonly JsValue _js;
		readonly Dictionary<string, List<VariableObserver>> _observers = new Dictionary<string, List<VariableObserver>>();

		public Story(string jsonString)
		{
			_js = InkJs.Call("make", jsonString.TrimStart('\uFEFF'));
			variablesState = new VariablesState(this);
			state = new StoryState(this);
		}

		public VariablesState variablesState { get; }
		public StoryState state { get; }
		public bool canContinue => InkJs.Call("canContinue", _js).AsBoolean();
		public string currentText => InkJs.Call("text", _js) is var t && t.IsString() ? t.AsString() : null;
		public List<string> currentTags => InkJs.Call("tags", _js).AsArray().Select(t => t.AsString()).ToList();
		public List<Choice> currentChoices => InkJs.Call("choices", _js).AsArray()
			.Select(c => new Choice { text = c.Get(0).AsString(), index = (int)c.Get(1).AsNumber() }).ToList();

		public string Continue() => InkJs.Call("cont", _js) is var t && t.IsString() ? t.AsString() : null;
		public void ChooseChoiceIndex(int choiceIdx) => InkJs.Call("choose", _js, choiceIdx);
		public void ResetState() => InkJs.Call("reset", _js);

		public void ChoosePathString(string path, bool resetCallstack = true, params object[] arguments) =>
			InkJs.Call("path", new object[] { _js, path, resetCallstack }.Concat(arguments ?? new object[0]).ToArray());

		public object EvaluateFunction(string functionName, params object[] arguments) =>
			InkJs.ToCs(InkJs.Call("evalFn", new object[] { _js, functionName }.Concat(arguments ?? new object[0]).ToArray()));

		public void ObserveVariable(string variableName, VariableObserver observer)
		{
			if (!_observers.TryGetValue(variableName, out var list))
			{
				InkJs.Call("observe", _js, variableName, new ClrFunction(InkJs.Engine, "observer", (self, args) =>
				{
					var value = InkJs.ToCs(args[1]);
					foreach (var o in _observers[variableName].ToArray()) o(variableName, value);
					return JsValue.Undefined;
				}));
				_observers[variableName] = list = new List<VariableObserver>();
			}
			list.Add(observer);
		}

		/// <summary>
		/// When both arguments are null, this stub clears every observer of every variable. Ink's
		/// runtime does nothing in that case, and acts only when an observer or a variable name is
		/// given.
		/// </summary>
		public void RemoveVariableObserver(VariableObserver observer = null, string specificVariableName = null)
		{
			foreach (var pair in _observers)
				if (specificVariableName == null || pair.Key == specificVariableName)
				{
					if (observer == null) pair.Value.Clear();
					else pair.Value.Remove(observer);
				}
		}
	}

	/// <summary>
	/// Only text and index are carried here. Ink's Choice also has further members, such as
	/// sourcePath and tags.
	/// </summary>
	public class Choice
	{
		public string text;
		public int index;
	}

	public class VariablesState
	{
		readonly Story _story;
		internal VariablesState(Story story) => _story = story;

		public object this[string variableName]
		{
			get => InkJs.ToCs(InkJs.Call("get", _story._js, variableName));
			set => InkJs.Call("set", _story._js, variableName, value);
		}
	}

	public class StoryState
	{
		readonly Story _story;
		internal StoryState(Story story) => _story = story;

		public string ToJson() => InkJs.Call("toJson", _story._js).AsString();
		public void LoadJson(string json) => InkJs.Call("loadJson", _story._js, json.TrimStart('\uFEFF'));
	}

	public struct InkListItem
	{
		public readonly string originName;
		public readonly string itemName;
		public InkListItem(string originName, string itemName) { this.originName = originName; this.itemName = itemName; }
	}

	public class InkList : Dictionary<InkListItem, int>
	{
		public bool ContainsItemNamed(string itemName) => Keys.Any(k => k.itemName == itemName);
	}
}
