/*
 * Drives the main menu as a player would, through the press helper and engine steps, and checks
 * the results on disk, in PlayerPrefs and in engine settings. The helpers find menu objects by
 * hierarchy path, read the profile slot labels, and write a profiles file plus saves for startMenu
 * to pick up. Each test starts the menu itself. The version test restores
 * Core.minorVersionCompatibility in a finally block so later tests start from 0.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Game profiles (J2), options (J3) and controls (J4), all from the main menu.</summary>
public class MenuTests : GameTest
{
	/// <summary>
	/// The path is relative to the main menu object, one child name per '/' segment; a missing
	/// object gives a null Transform, so the test fails with a NullReferenceException rather than
	/// an assertion.
	/// </summary>
	static GameObject find(string path) { return Core.UI.mainMenu.transform.Find(path).gameObject; }

	static string[] slotTexts()
	{
		// Labels come in hierarchy order, so index 0 is slot id 1, index 1 is id 2, and so on.
		return Core.UI.mainMenu.profilesMenu.GetComponentsInChildren<GameProfileBtn>().Select(b => b.GetComponent<tk2dTextMesh>().text).ToArray();
	}

	/// <summary>Writes profs.dat as the game does (five slots, encrypted) and a world file in prof1..3.</summary>
	void writeProfiles(int major, int minor, int activeId, int day)
	{
		// Only activeId is Active and carries the day; writeProfiles(4, 0, 3, 7) gives id 3 active
		// on day 7 and ids 1, 2, 4 and 5 inactive on day 0.
		string profiles = string.Join(",", Enumerable.Range(1, 5).Select(i => "{\"id\":" + i + ",\"Active\":" + (i == activeId ? "true" : "false") + ",\"day\":" + (i == activeId ? day : 0) + "}"));
		// The major and minor numbers in this header decide whether the menu keeps or wipes the
		// file.
		File.WriteAllText(dataPath + "/profs.dat", new SimpleAES().Encrypt("{\"majorVersion\":" + major + ",\"minorVersion\":" + minor + ",\"RCVersion\":0,\"profiles\":[" + profiles + "]}"));
		// Saves go into prof1 to prof3 whichever slot is active, so a test can check that a delete
		// or wipe reaches only the files it should.
		for (int i = 1; i <= 3; i++) {
			Directory.CreateDirectory(dataPath + "/prof" + i);
			File.WriteAllText(dataPath + "/prof" + i + "/sav.dat", "world");
		}
	}

	[Fact]
	public void J2_anEmptySlotCreatesAProfileAndPlayStartsANewGameInIt()
	{
		startMenu();
		MainMenu menu = Core.UI.mainMenu;
		press(menu.playBtn);
		// No profiles file is written here, so all five slots are expected to read Empty.
		Assert.Equal(new[] { "Empty", "Empty", "Empty", "Empty", "Empty" }, slotTexts());
		// Index 1 is the second slot, which is why profile id 2 is expected next.
		press(menu.profilesMenu.GetComponentsInChildren<GameProfileBtn>()[1].gameObject);
		Assert.True(menu.creatingProfile);
		Assert.Equal(2, Core.currentProfile.id);
		// The profiles file must exist as soon as the slot is pressed, before Play.
		Assert.True(File.Exists(dataPath + "/profs.dat"));
		press(find("GameProfileAdvanced/Play"));
		runUntil(() => Application.loadedLevelName == "nowySwiat_zborderami_2");
		Assert.False(Core.mainMenu);
		Assert.False(Core.loadingGame);
		Assert.Equal(2, Core.currentProfile.id);
	}

	[Fact]
	public void aSavedProfileShowsItsDayAndDeleteWipesIt()
	{
		writeProfiles(4, 0, 3, 7);
		startMenu();
		MainMenu menu = Core.UI.mainMenu;
		press(menu.playBtn);
		// Index 2 is slot id 3, the one written as active.
		GameProfileBtn slot = menu.profilesMenu.GetComponentsInChildren<GameProfileBtn>()[2];
		Assert.Equal("Profile 3", slot.GetComponent<tk2dTextMesh>().text);
		// The slot label reads "Day: 7", while the advanced panel below uses "Day 7" with no
		// colon.
		Assert.Equal("Day: 7", slot.dayText.text);
		press(slot.gameObject);
		Assert.False(menu.creatingProfile);
		Assert.Equal("Day 7", find("GameProfileAdvanced/Day").GetComponent<tk2dTextMesh>().text);
		press(find("GameProfileAdvanced/DeleteBtn"));
		Assert.False(File.Exists(dataPath + "/prof3/sav.dat"));
		Assert.True(File.Exists(dataPath + "/prof1/sav.dat"));
		// Entry index 2 is id 3: the delete must clear its Active flag while prof1's save stays.
		Assert.False(Core.saveManager.loadGameProfiles().profiles[2].Active);
		Assert.Equal("Empty", slotTexts()[2]);
	}

	/// <summary>A newer profiles file is kept; an older one below the floor, or one that will not decrypt, is wiped with the saves.</summary>
	[Fact]
	public void profilesFileFromAnotherVersionOrDamaged()
	{
		startMenu();
		// Minor version 3 becomes the floor for this test only; the finally block puts it back.
		Core.minorVersionCompatibility = 3;
		try {
			// Major version 5 is newer, so the file and the saves must be kept.
			writeProfiles(5, 0, 1, 2);
			press(Core.UI.mainMenu.playBtn);
			Assert.Equal("Profile 1", slotTexts()[0]);
			Assert.True(File.Exists(dataPath + "/prof1/sav.dat"));

			foreach (string bad in new[] { "old", "damaged" }) {
				// Leaving the profiles menu first means the next press on Play opens it again with
				// the file just written.
				press(find("ProfilesMenu/Back"));
				// Version 4.2 has minor 2, below the floor of 3, so it counts as old.
				writeProfiles(4, 2, 1, 2);
				if (bad == "damaged")
					File.WriteAllText(dataPath + "/profs.dat", "not a profiles file");
				press(Core.UI.mainMenu.playBtn);
				Assert.Equal("Empty", slotTexts()[0]);
				Assert.False(File.Exists(dataPath + "/prof1/sav.dat"));
				Assert.False(File.Exists(dataPath + "/prof2/sav.dat"));
				Assert.False(File.Exists(dataPath + "/profs.dat"));
			}
		} finally {
			Core.minorVersionCompatibility = 0;
		}
	}

	[Fact]
	public void J3_optionsShowApplyForAChangeApplyWritesItAndDiscardRevertsIt()
	{
		startMenu();
		MainMenu menu = Core.UI.mainMenu;
		press(find("Menu0/Options"));
		Assert.True(menu.VideoMenu.gameObject.activeInHierarchy);
		Assert.False(menu.ApplyOptionsBtn.activeSelf);
		press(find("OptionsMenu/VideoMenu/Vsync"));
		Assert.True(menu.ApplyOptionsBtn.activeSelf && menu.RevertOptionsBtn.activeSelf);
		press(menu.ApplyOptionsBtn);
		// Apply must write both the stored preference and the engine setting.
		Assert.Equal(1, PlayerPrefs.GetInt("Vsync"));
		Assert.Equal(1, QualitySettings.vSyncCount);
		Assert.False(menu.ApplyOptionsBtn.activeSelf);

		// The music slider, dragged with the mouse, sets the mixer at once; the video tab with the change unapplied.
		float musicVol() { Core.Controller.masterMixer.GetFloat("musicVol", out float v); return v; }
		press(find("OptionsMenu/Audio"));
		Vector3 p = menu.AudioMenu.musicSlider.transform.position;
		// The mouse goes 50 units right of the slider's x; its screen y is taken from the slider's
		// z. The button is held for exactly one step.
		Input.mousePosition = new Vector3(p.x + 50f, p.z, 0f);
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		// Slider and mixer are compared to two decimal places.
		Assert.Equal(0.75f, menu.AudioMenu.musicSlider.Magnitude, 2);
		Assert.Equal(0.75f, musicVol(), 2);
		Assert.True(menu.ApplyOptionsBtn.activeSelf);
		press(find("OptionsMenu/Video"));
		// Switching tabs with the audio change still unapplied must raise the apply box instead.
		Assert.True(menu.applySettingsBox.activeSelf);
		press(find("ApplySettingsBox/No"));
		// Answering No reverts the slider, the stored volume and the mixer together.
		Assert.Equal(1f, menu.AudioMenu.musicSlider.Magnitude);
		Assert.Equal(1f, PlayerPrefs.GetFloat("MusicVolume"));
		Assert.Equal(1f, musicVol());
		Assert.True(menu.VideoMenu.gameObject.activeInHierarchy);
	}

	[Fact]
	public void languageTakesTheRestartBox_aResizeOfOneSideIsAChange_gammaAndBackLeaveNoChange()
	{
		startMenu();
		MainMenu menu = Core.UI.mainMenu;
		press(find("Menu0/Options"));
		// English, stored on the first launch, picked again is no change.
		Assert.Equal("English", menu.VideoMenu.LanguageText.text);
		press(find("OptionsMenu/VideoMenu/Language"));
		// Two presses bring the choice back to English, so nothing is pending.
		press(find("OptionsMenu/VideoMenu/Language"));
		Assert.False(menu.ApplyOptionsBtn.activeSelf);
		press(find("OptionsMenu/VideoMenu/Language"));
		Assert.Equal("Polski", menu.VideoMenu.LanguageText.text);
		press(menu.ApplyOptionsBtn);
		Assert.True(menu.restartBox.activeSelf);
		// The language is not stored while the restart box is open, and No keeps "EN" and drops
		// the pending choice.
		Assert.Equal("EN", PlayerPrefs.GetString("LanguageCode"));
		press(find("RestartBox/No"));
		Assert.Equal("EN", menu.VideoMenu.destLanguageCode);
		Assert.False(menu.ApplyOptionsBtn.activeSelf);

		// The window resized to another height only: Apply stores the new size.
		Screen.SetResolution(1920, 900, true);
		EngineLoop.Step();
		Assert.True(menu.ApplyOptionsBtn.activeSelf);
		press(menu.ApplyOptionsBtn);
		Assert.Equal(1920, PlayerPrefs.GetInt("ScreenWidth"));
		Assert.Equal(900, PlayerPrefs.GetInt("ScreenHeight"));
		Assert.False(menu.ApplyOptionsBtn.activeSelf);

		// The gamma box opens from the video options and closes back to them.
		press(find("OptionsMenu/VideoMenu/Gamma"));
		// The gamma box replaces the options menu rather than opening on top of it.
		Assert.True(menu.gammaBox.activeSelf && !menu.OptionsMenu.activeSelf);
		press(find("GammaBox/Yes"));
		Assert.True(menu.VideoMenu.gameObject.activeInHierarchy && !menu.gammaBox.activeSelf);
		// Back with nothing changed goes straight to the menu.
		press(find("OptionsMenu/Back"));
		Assert.True(menu.Menu0.activeSelf);
		Assert.False(menu.applySettingsBox.activeSelf);
	}

	[Fact]
	public void J4_controlsListTheDefaultKeysAndRebindOne()
	{
		startMenu();
		MainMenu menu = Core.UI.mainMenu;
		press(find("Menu0/Options"));
		press(find("OptionsMenu/Controls"));
		Transform list = menu.ControlsMenu.inputs.transform;
		// A row is the text of every child named after the action, in child order: the action
		// label, then the primary and secondary keys, with "None" for an unbound key.
		string[] row(string action) => list.Cast<Transform>().Where(t => t.name == action).Select(t => t.GetComponent<tk2dTextMesh>().text).ToArray();
		Assert.Equal(new[] { "Up", "W", "UpArrow" }, row("Up"));
		Assert.Equal(new[] { "Inventory", "Tab", "Keypad0" }, row("Inventory"));
		Assert.Equal(new[] { "PrimaryAction", "Mouse0", "None" }, row("PrimaryAction"));

		// The label and the key entry share the action's name, so the key is picked as the one
		// that carries a Button.
		GameObject upKey = list.Cast<Transform>().First(t => t.name == "Up" && t.GetComponent<Button>() != null).gameObject;
		press(upKey);
		// A key held for one step is captured as the new primary binding.
		Input.SetKey(KeyCode.K, true);
		EngineLoop.Step();
		Assert.Equal(new[] { "Up", "K", "UpArrow" }, row("Up"));
		Input.SetKey(KeyCode.K, false);

		// Escape can't be bound: the binding stays and the options stay open.
		press(upKey);
		// Escape is pressed for one step and released on the next, so a release cannot reach the
		// menu as a back press either.
		Input.SetKey(KeyCode.Escape, true);
		EngineLoop.Step();
		Input.SetKey(KeyCode.Escape, false);
		EngineLoop.Step();
		Assert.Equal(new[] { "Up", "K", "UpArrow" }, row("Up"));
		Assert.True(menu.ControlsMenu.gameObject.activeInHierarchy);

		press(find("OptionsMenu/ControlsMenu/RelativeControls"));
		Assert.Equal(1, PlayerPrefs.GetInt("RelativeControls"));
		Assert.Equal("Yes", menu.ControlsMenu.relativeControlsBtn.text);
		// Revert restores the default keys and also resets relative controls to 0 and "No".
		press(find("OptionsMenu/ControlsMenu/RevertControls"));
		Assert.Equal(new[] { "Up", "W", "UpArrow" }, row("Up"));
		Assert.Equal(0, PlayerPrefs.GetInt("RelativeControls"));
		Assert.Equal("No", menu.ControlsMenu.relativeControlsBtn.text);

		// Bound anew, the key moves the player in a game after a restart.
		press(upKey);
		// K is bound again after the revert so the restart can show that the binding persists.
		key(KeyCode.K);
		restart();
		startNewGame();
		// Input is held back until the player is no longer performing an action.
		runUntil(() => !Core.Player.performingAction);
		Vector3 from = Core.Player.transform.position;
		Input.SetKey(KeyCode.K, true);
		run(0.5f);
		// Half a second holding K must carry the player toward +z.
		Assert.True(Core.Player.transform.position.z > from.z);
	}
}
