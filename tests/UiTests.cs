/*
 * Checks UI behaviour on the same Play helpers: hover glow moving between targets, a clickable
 * poster, the pause-menu help popup with debug tools hidden, the animated title logo and inventory
 * ping, and the error a spawner logs without a prefab.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests : Play
{
	[Fact] // job 20
	public void HoverGlowsPosterCyclesHelpPopupClosesAndDebugToolsAreHidden()
	{
		NewGame();
		Free();
		Do("click MapButton", "click GoToLounge");
		Reached("Il treno sobbalza");
		Knot("NoKnot");
		Next();
		Wait(1);
		var contessa = Obj("Contessa");
		Do("hover Contessa");
		// Glow is read from the material's _GlowScale: 1 while hovered, then 0 once another target
		// is hovered. NotSaw checks that hovering the poster logs no Unity missing-receiver
		// message.
		Assert.Equal(1f, contessa.GetComponent<Image>().material.GetFloat("_GlowScale"));
		Do("hover Poster");
		NotSaw("has no receiver");
		Assert.Equal(0f, contessa.GetComponent<Image>().material.GetFloat("_GlowScale"));
		Do("click Poster");
		Assert.Equal("poster_1", Obj("Poster").GetComponent<Image>().sprite.name);
		Do("press Escape", "wait 0.2", "click Help");
		Assert.NotNull(Obj("HelpPopup(Clone)"));
		Assert.Null(Obj("DebugTools"));
		Do("click ClosePopup");
		Assert.Null(Obj("HelpPopup(Clone)"));
	}

	[Fact]
	public void LogoOscillatesPingFlickersAndAnUnsetInstantiateLogsAnError()
	{
		Title();
		var logo = Obj("TitleScreen(Clone)/Logo").transform;
		var scale = logo.localScale;
		Wait(0.3f);
		Assert.NotEqual(scale, logo.localScale);
		Do("click NewGame", "wait 1", "set NameInput Mario", "click Submit", "wait 1");
		Free();
		Knot("Inventario");
		Next();
		var ping = Obj("InventoryHighlightPing").GetComponent<Image>();
		var alpha = ping.color.a;
		Wait(0.3f);
		Assert.NotEqual(alpha, ping.color.a);
		Mark();
		// Passing true includes inactive children so the hidden DebugSpawn can be found; Single
		// fails unless exactly one matches.
		Obj("PauseScreen").GetComponentsInChildren<InstantiatePrefabAt>(true).Single(a => a.name == "DebugSpawn").InstantiatePrefab();
		Saw("Error: DebugSpawn tried to instantiate prefab:null");
	}
}
