using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void J1_theStartPlaysTheIntroThenOpensTheMainMenu()
	{
		Application.LoadLevel(0);
		run(1f);
		Assert.True(Core.forbidInputs);
		Assert.False(Core.UI.mainMenu.gameObject.activeInHierarchy);
		runUntil(() => Core.UI.mainMenu.gameObject.activeInHierarchy && !Core.forbidInputs);
		Assert.True(Core.mainMenu);
		Assert.True(Core.coreStarted);
		Assert.Null(Core.WorldGenerator);

		// A first launch stores the default language and volumes, which reach the mixer, and opens the gamma box over the menu.
		EngineLoop.Step();
		MainMenu menu = Core.UI.mainMenu;
		Core.Controller.masterMixer.GetFloat("musicVol", out float music);
		Core.Controller.masterMixer.GetFloat("soundVol", out float sound);
		Assert.True(PlayerPrefs.GetString("LanguageCode") == "EN" && music == 1f && sound == 1f);
		Assert.True(menu.gammaBox.activeSelf && !menu.Menu0.activeSelf);
		press(menu.gammaBox.transform.Find("Yes").gameObject);
		Assert.True(menu.Menu0.activeSelf && !menu.OptionsMenu.activeSelf);
		// The next launch opens the menu without it.
		restart();
		Application.LoadLevel(0);
		runUntil(() => Core.UI != null && Core.UI.mainMenu.gameObject.activeInHierarchy && !Core.forbidInputs);
		EngineLoop.Step();
		Assert.True(Core.UI.mainMenu.Menu0.activeSelf && !Core.UI.mainMenu.gammaBox.activeSelf);
	}
}
