/*
 * Drives the RunnerWorkbench level editor and the Prototype scene with host command strings
 * through Do, then checks the labels, which objects are active and the lines the game printed.
 * Each test boots its own scene; tests that read the log call Mark first, so Saw looks only at
 * what came after. One test also exercises RunnerLevelsDB directly, loading its JSON asset into a
 * fresh instance.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EditorTests : Play
{
	/// <summary>
	/// The half-second wait lets the scene's start-up run before any command is sent.
	/// </summary>
	void Workbench()
	{
		Boot("RunnerWorkbench");
		Wait(0.5f);
	}

	/// <summary>
	/// Counts the tiles under LevelTiles: 9 once the grid is at its three-row minimum, 12 after one
	/// more "press D".
	/// </summary>
	static int Tiles => Obj("LevelTiles").transform.childCount;

	[Fact] // job 17
	public void EditorScrollsPlacesTilesAndProjectilesAddsRowsSavesAsNewAndPlays()
	{
		Workbench();
		Assert.Equal("Rows: 7", Text("Rows"));
		var start = Obj("Level").transform.localPosition;
		// Holding RightArrow for half a second must move the Level transform, which shows the view
		// scrolls.
		Do("hold RightArrow", "wait 0.5", "release RightArrow");
		Assert.NotEqual(start, Obj("Level").transform.localPosition);
		// Across these steps the row count goes from 7 to 8, and the two clicks (the second with
		// LeftShift held) must leave a Spring tile and a BouncingBall projectile.
		Do("press W", "press E", "click LevelTiles/Tile(Clone)", "hold LeftShift", "click LevelTiles/Tile(Clone)", "release LeftShift");
		// After SaveAsNew and selecting entry 4, the label must show database id 9 and the 8 rows
		// of the saved level.
		Do("set LevelName Nuovo", "set Speed 7", "click SaveAsNew", "set LevelSelect 4");
		Assert.Equal("DBID: 9", Text("DBID"));
		Assert.Equal("Rows: 8", Text("Rows"));
		Assert.NotNull(Obj("LevelTiles/Spring(Clone)"));
		Assert.NotNull(Obj("LevelProjectiles/BouncingBall(Clone)"));
		// Obj finds only active objects, so a null EditorUI means the editor UI was switched off
		// when play mode began.
		Do("click EditMode");
		Assert.Null(Obj("EditorUI"));
		Assert.NotNull(Obj("GameUI"));
	}

	[Fact]
	public void RowsAndLanesNeverGoBelowThree()
	{
		Workbench();
		// Five S presses from 7 rows would give 2, but the count stops at 3.
		Do("press S", "press S", "press S", "press S", "press S", "press A");
		Assert.Equal("Rows: 3", Text("Rows"));
		Assert.Equal(9, Tiles);
		Do("press D");
		Assert.Equal(12, Tiles);
	}

	[Fact]
	public void SaveIsOfferedOnlyWithANameAndASpeedAndSaveAsNewAddsUnderASavedName()
	{
		Workbench();
		Mark();
		// "set LevelName" with no value leaves the name empty, so Save must be refused.
		Do("set LevelName", "click Save");
		Saw("Refused: Save is not interactable");
		// A speed of 0 blocks SaveAsNew even when a name is set.
		Do("set LevelName Prova", "set Speed 0", "click SaveAsNew");
		Saw("Refused: SaveAsNew is not interactable");
		Do("set Speed 6", "click Save");
		// Save updates the loaded level (id 5) in place; only SaveAsNew adds a new entry.
		Saw("This level(5) is recognized by level DB and has been updated");
		Do("click SaveAsNew");
		Saw("level added to DB with id 9");
	}

	[Fact]
	public void AnEmptyLevelsDBOpensANewLevelToSave()
	{
		Boot("RunnerWorkbench");
		var editor = Obj("LevelEditor").GetComponent<RunnerLevelEditor>();
		((RunnerLevelsDB)typeof(RunnerLevelEditor).GetField("levelsDB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor)).levels.Clear();
		Wait(0.5f);
		Assert.Equal("Rows: 3", Text("Rows"));
		Do("set LevelName Primo", "set Speed 5", "click Save");
		Saw("level added to DB with id 9");
	}

	[Fact]
	public void LevelsDBRepairsAStaleLatestIDAndOverwritesBySameNameUnderAnotherID()
	{
		var db = ScriptableObject.CreateInstance<RunnerLevelsDB>();
		JsonUtility.FromJsonOverwrite(HostProgram.Asset("Data/RunnerLevelsDB.json"), db);
		// Overwrites only latestDBID with 6; AddNewlevel must hit an existing id, log the warning,
		// repair the counter and store the level as 9.
		JsonUtility.FromJsonOverwrite("{\"latestDBID\": 6}", db);
		Assert.True(db.AddNewlevel(new RunnerLevelData { name = "Nuovo", speed = 5 }));
		Assert.Equal(9, db.levels.Last().databaseID);
		Saw("Warning: A level with that ID already exists! Attempting to repair latestDBID");
		// The id 42 is not in the list, yet the count stays 5 and entry 0 takes speed 9, so the
		// level with the same name is overwritten.
		db.Savelevel(new RunnerLevelData { databaseID = 42, name = "Lezione: anelli", speed = 9 });
		Assert.Equal(5, db.levels.Count);
		Assert.Equal(9f, db.levels[0].speed);
	}

	[Fact]
	public void NoFloorGapsSwapsGapsForStandardTilesAndOpponentsGetTheirOwn()
	{
		// The preference is set before boot so the editor reads it on start-up.
		PlayerPrefs.SetInt("MinigameNoFloorGaps", 1);
		Workbench();
		// With NoFloorGaps on, tile type 5 shows a standard Tile in the preview and places no Gap;
		// type 4 still places an Opponent.
		Do("set TileType 5", "click LevelTiles/Tile(Clone)");
		Assert.NotNull(Obj("TilePreview/Tile(Clone)"));
		Assert.Null(Obj("LevelTiles/Gap(Clone)"));
		Do("set TileType 4", "click LevelTiles/Tile(Clone)");
		Assert.NotNull(Obj("LevelTiles/Opponent(Clone)"));
	}

	[Fact]
	public void InvincibilityKeepsTheRingsOnSpikes()
	{
		PlayerPrefs.SetInt("MinigameInvincibility", 1);
		Workbench();
		Do("set TileType 3", "click LevelTiles/Tile(Clone)[8]", "click EditMode", "wait 6");
		// Only the last printed "Rings: " line counts, and it must end in 5/3.
		Assert.EndsWith("Rings: 5/3", Log.Split('\n').Last(l => l.Contains("Rings: ")));
	}

	[Fact] // job 18
	public void PrototypeMenuPicksARulesetReloadsAndKickflipsTheTrain()
	{
		Boot("Prototype");
		Wait(0.5f);
		// Time stays frozen while the ruleset menu is shown.
		Assert.Equal(0f, Time.timeScale);
		Do("click Survival", "wait 3");
		Assert.Equal(PrototypeManager.MinigameRuleset.Survive, PrototypeManager.Instance.CurrentRules);
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(Obj("PrototypeMenu"));
		Assert.Equal("train_front", Obj("PrototypeTrain").GetComponent<SpriteRenderer>().sprite.name);
		Do("click EditMode", "wait 4");
		Assert.True(Obj("ProgressFill").GetComponent<RectTransform>().anchorMax.x > 0);
		Do("click QuitPrototype");
		// Quitting only sets Host.QuitRequested, which the test reads.
		Assert.True(Host.QuitRequested);
	}
}
