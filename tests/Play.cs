using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test boots a scene the way the host does, types the host's commands and reads what the game printed.
public abstract class Play : IDisposable
{
	readonly TextWriter console = Console.Out;
	readonly StringWriter output = new StringWriter();
	/// <summary>
	/// Each test gets its own folder under the temp path, so save files and other written data
	/// never carry over from one test to the next.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "conductor-tests", Guid.NewGuid().ToString("N"));
	int mark;

	protected Play()
	{
		// This is set before any scene boots, so everything the game writes lands in this test's
		// folder.
		Host.PersistentDataPath = dir;
		Console.SetOut(output);
		// Dialog text shows whole at once, so waits do not depend on reveal speed. The reveal test
		// turns this back on before it boots.
		PlayerPrefs.SetInt("TextAnimation", 0);
	}

	public void Dispose()
	{
		Host.Reset();
		Console.SetOut(console);
		// A missing folder also lands here, because DirectoryNotFoundException is an IOException.
		// A test that never wrote anything therefore still ends cleanly.
		try { Directory.Delete(dir, true); } catch (IOException) { }
		// Any logged line containing "Exception" fails the test, even if every assert passed.
		Assert.False(Log.Contains("Exception"), "an exception was logged:\n" + Tail);
	}

	protected string Log => output.ToString();
	/// <summary>
	/// Failure messages show only the last 6000 characters of the log.
	/// </summary>
	string Tail => Log.Length > 6000 ? Log.Substring(Log.Length - 6000) : Log;
	/// <summary>
	/// Before the first Mark, mark is 0, so this is the whole log of the test.
	/// </summary>
	protected string Since => Log.Substring(mark);
	protected void Mark() => mark = output.GetStringBuilder().Length;

	protected static void Boot(string scene) => HostProgram.Boot(scene);
	protected static void Do(params string[] lines) { foreach (var l in lines) HostProgram.Command(l); }
	/// <summary>
	/// The invariant culture makes 0.5 print as "0.5", never "0,5", whatever the machine's locale.
	/// </summary>
	protected static void Wait(float seconds) => Do("wait " + seconds.ToString(CultureInfo.InvariantCulture));
	protected static string Shown => HostProgram.Screen();
	protected static object Var(string name) => StoryManager.Instance.story.variablesState[name];

	// frames until the game prints text (after the last Mark) or the time is up
	protected bool Until(string text, float seconds = 30)
	{
		// Text printed before the last Mark never counts, and Until does not move the mark itself.
		int from = mark;
		var sb = output.GetStringBuilder();
		// The count is frames at 60 per second: 30 s gives 1800 frames and 1801 checks.
		for (int i = Mathf.RoundToInt(seconds * 60); ; i--)
		{
			if (sb.Length - from >= text.Length)
			{
				if (sb.ToString(from, sb.Length - from).Contains(text)) return true;
				// The next scan overlaps the old one by text.Length - 1 characters, so a match
				// split across frames is still found. For example, with a 5-character text and a
				// 100-character log, the next scan starts at 96.
				from = sb.Length - text.Length + 1;
			}
			if (i <= 0) return false;
			Host.Frame();
		}
	}

	protected bool Until(Func<bool> done, float seconds = 30)
	{
		// done is checked once more after the last frame, so a condition met on that frame still
		// counts.
		for (int i = Mathf.RoundToInt(seconds * 60); i > 0 && !done(); i--) Host.Frame();
		return done();
	}

	protected void Reached(string text, float seconds = 30) => Assert.True(Until(text, seconds), "never printed \"" + text + "\":\n" + Tail);
	/// <summary>
	/// Saw runs no frames; it only looks at what was already printed since the last Mark.
	/// </summary>
	protected void Saw(string text) => Assert.True(Since.Contains(text), "not printed \"" + text + "\":\n" + Tail);
	protected void NotSaw(string text) => Assert.False(Since.Contains(text), "printed \"" + text + "\":\n" + Tail);

	// an active object by name or path suffix, as the host's click finds it
	protected static GameObject Obj(string spec) => HostProgram.Find(spec, true);

	protected static string Text(string spec) => Obj(spec).GetComponent<TMP_Text>().text;

	// the title screen after the story's first line
	protected void Title()
	{
		Boot("Main");
		Wait(0.5f);
	}

	// title "new game", then the name typed into the name entry screen: the Train greets the player
	protected void NewGame(string name = "Mario")
	{
		Title();
		Do("click NewGame", "wait 1", "set NameInput " + name, "click Submit", "wait 1");
	}

	// the rest of the Name_Entry knot, up to its EndConversation: free in the environment
	protected void Free()
	{
		Next(); Next(); Next();
	}

	// as StartDialog and GameManager do
	protected void Knot(string knot)
	{
		// Marking first makes Saw see only what this knot printed.
		Mark();
		StoryManager.Instance.GoToKnot(knot);
		Wait(1);
	}

	protected void Next() => Do("wait 1", "click ClickToContinue");
}
