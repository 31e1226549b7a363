/*
 * Saves through the pause screen into SaveData.data under the run's temporary persistent path,
 * loads that slot after rebooting Main, and checks the player name, environment, dialog, stage
 * characters and music. Two more tests check that a missing file or a file of another serialized
 * type leaves the load slot not interactable.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class SaveTests : Play
{
	[Fact] // job 12
	public void SavedSlotIsWrittenAndLoadingItInANewRunRestoresTheGame()
	{
		NewGame();
		Free();
		Knot("Dialogo");
		// The slot is written while the Dialogo knot is running, so loading must show that dialog
		// again.
		Do("press Escape", "wait 0.2", "click PauseScreen/Save", "click Slot(Clone)");
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveData.data")));
		Assert.Equal("Mario", Text("Slot(Clone)/PlayerName"));
		Assert.Equal("Name Entry", Text("Slot(Clone)/Location"));
		// Title reboots Main without removing the save file; Mark makes Saw check only what the
		// load printed.
		Title();
		Mark();
		Do("click TitleScreen(Clone)/LoadGame", "click Slot(Clone)", "wait 1");
		Assert.Equal("Mario", StoryManager.Instance.GetPlayerName());
		Assert.Equal("Name_Entry", GameManager.Instance.GetEnvironmentName());
		Saw("Dialog: Capotreno, chi ha trovato il corpo?");
		Assert.Contains(StageManager.Instance.GetState().StageCharacters, c => c.Name == "barry");
		Assert.Contains("♪notte playing", Shown);
	}

	[System.Serializable]
	public class NotASave : IDeserializationCallback
	{
		/// <summary>
		/// Static, so it is set only if some formatter completes deserializing a NotASave and stays
		/// set for the rest of the process.
		/// </summary>
		public static bool Read;
		public void OnDeserialization(object sender) => Read = true;
	}

	[Fact]
	public void ASaveFileOfAnotherTypeIsNotReadAndItsSlotsAreEmpty()
	{
		Title();
		Directory.CreateDirectory(Application.persistentDataPath);
		using (var file = File.Create(Path.Combine(Application.persistentDataPath, "SaveData.data")))
			new BinaryFormatter().Serialize(file, new NotASave());
		Do("click TitleScreen(Clone)/LoadGame");
		Assert.False(NotASave.Read);
		Mark();
		Do("click Slot(Clone)");
		Saw("Refused: Slot(Clone) is not interactable");
	}

	[Fact]
	public void EmptySlotIsNotOfferedForLoading()
	{
		Title();
		Do("click TitleScreen(Clone)/LoadGame");
		Mark();
		Do("click Slot(Clone)");
		Saw("Refused: Slot(Clone) is not interactable");
		Assert.NotNull(Obj("TitleScreen(Clone)"));
	}
}
