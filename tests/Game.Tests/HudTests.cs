using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Messages and HUD (J33), sound (J34).</summary>
public class HudTests : GameTest
{
	static AudioObject[] playing(string id) => AudioController.GetPlayingAudioObjects().Where(a => a.audioID == id).ToArray();
	static float alpha(GameObject go) => go.GetComponentInChildren<tk2dBaseSprite>().color.a;

	/// <summary>From a new game: a bubble follows its speaker through its texts, a help message fades in and out,
	/// the black screen fades, the save shows its indicator.</summary>
	[Fact]
	public void J33_aBubbleFollowsItsSpeakerAHelpMessageFadesTheScreenFadesAndTheSaveShows()
	{
		startNewGame();
		Core.Controller.timeChangeInterval = 1f;
		UI ui = Core.UI;
		Transform box = new GameObject("Box").transform;
		box.position = Core.Player.transform.position + new Vector3(200f, 0f, 0f);
		CharacterMessage m = Core.displayMessage("first", box);
		string second = new string('x', 78);
		m.texts = new List<string> { "first", second };
		HelpMessage help = Core.displayHelpMessage("help");
		help.longevity = 2f;
		Assert.Equal(0f, help.textMesh.color.a);
		box.position += new Vector3(50f, 0f, 0f);
		run(1.1f);
		Assert.True(m.transform.position == box.position + m.offset && help.textMesh.color.a == 1f);

		ui.tweenBlackScreen(Color.black, 0.5f);
		Core.saveManager.Save(true, true, false);
		run(1.1f);
		Assert.True(Core.helpMessage == null);
		Assert.True(alpha(ui.blackScreen) == 1f && alpha(ui.savingIndicator) == 1f);
		ui.tweenBlackScreen(new Color(0f, 0f, 0f, 0f), 0.5f);
		run(2f);
		Assert.False(ui.blackScreen.activeSelf || alpha(ui.savingIndicator) > 0f || help != null);
		Assert.Equal(second, m.textMesh.text);
		Assert.Equal(7f, m.waitAndDie.longevity);
		run(7f);
		Assert.True(m == null);
	}

	/// <summary>From a new game: a hit flashes the blood overlay and blurs the view a while, the HUD hides and shows, poison
	/// and banshee overlays come and go, the end screen pauses.</summary>
	[Fact]
	public void overlaysComeAndGoTheHudHidesAndTheEndScreenPauses()
	{
		startNewGame();
		Core.Controller.timeChangeInterval = 1f;
		UI ui = Core.UI;
		Core.Player.getHit(10f);
		Assert.True(ui.transform.Find("BloodOverlay") != null && Core.CamMain.GetComponent<MotionBlur>().enabled);
		ui.hidePlayerUI();
		Assert.False(ui.bars.activeSelf || Core.Hotbar.thisUI.activeSelf);
		ui.showPlayerUI();
		Assert.True(ui.bars.activeSelf && Core.Hotbar.thisUI.activeSelf);
		run(1.1f);
		Assert.True(ui.transform.Find("BloodOverlay") == null);
		run(2f);
		Assert.False(Core.CamMain.GetComponent<MotionBlur>().enabled);

		// Poison sounds and flashes two overlays a second while it lasts; the banshee overlay goes once clear.
		Core.Player.startPoison(1f, 1f);
		Assert.Single(playing("poison_nois"));
		Assert.Equal(2, ui.poisonOverlay.childCount);
		ui.initBansheeOverlay();
		Core.tweenAlpha(ui.bansheeOverlay.gameObject, 0.5f, 0.5f);
		ui.wantToRemoveBansheeOverlay();
		run(1.1f);
		Assert.True(ui.poisonOverlay.childCount == 4 && ui.bansheeOverlay != null);
		Core.Player.stopPoison();
		Core.tweenAlpha(ui.bansheeOverlay.gameObject, 0f, 0.5f);
		run(1f);
		Assert.False(ui.poisonOverlayOn || ui.bansheeOverlay != null);
		// The end screen: black, then paused with inputs locked.
		ui.showEndGame();
		Assert.True(ui.EarlyAccessEndScreen.activeSelf);
		run(1.1f);
		Assert.True(alpha(ui.blackScreenTop) == 1f && Time.timeScale == 0f && Core.forbidInputs);
		// A pooled piece placed on the screen, despawned and spawned again, follows a new screen size.
		Transform piece = Core.AddPooledPrefab("UI", "PopupBackground", Vector3.zero, Quaternion.identity);
		piece.gameObject.AddComponent<PositionMe>().screenAnchor = ScreenAnchor.MiddleCenter;
		EngineLoop.Step();
		Core.RemovePooledPrefab(piece);
		Assert.Same(piece, Core.AddPooledPrefab("UI", "PopupBackground", Vector3.zero, Quaternion.identity));
		Screen.SetResolution(1280, 720, true);
		EngineLoop.Step();
		Assert.Equal(640f, piece.position.x);
	}

	/// <summary>The pause menu's music resumes where it was left; the quit box tells the time since the last save, whole
	/// days too; hungry, back to the main menu, the health bar's pulse ends with its scene.</summary>
	[Fact]
	public void thePauseMenusMusicResumes_theQuitBoxTellsTheTimeSinceTheSave_aHungryPlayerGoesBackToTheMainMenu()
	{
		startNewGame();
		key(KeyCode.Escape);
		run(0.5f);
		key(KeyCode.Escape);
		Assert.Empty(playing("DW1"));
		key(KeyCode.Escape);
		Assert.InRange(playing("DW1").Single().audioTime, 0.5f, 0.6f);
		MainMenu menu = Core.UI.mainMenu;
		tk2dTextMesh title = menu.confirmBox.transform.Find("Title").GetComponent<tk2dTextMesh>();
		foreach ((System.TimeSpan ago, string text) in new[] { (System.TimeSpan.Zero, "0 seconds"), (new System.TimeSpan(1, 2, 0, 0), "1 day 2 hours") }) {
			Core.saveManager.lastTimeSaved = System.DateTime.Now - ago;
			press(menu.quitBtn);
			Assert.Equal("timeSinceLastSave: " + text + ".", title.text);
			press(menu.confirmBox.transform.Find("No").gameObject);
		}
		Core.Controller.tryToActivateHunger();
		string log = logOf(() => {
			press(menu.mainMenuBtn);
			press(menu.confirmBox.transform.Find("Yes").gameObject);
			run(2f);
		});
		Assert.True(Core.mainMenu && Core.UI.mainMenu.gameObject.activeSelf);
		Assert.DoesNotContain("Exception", log);
	}

	/// <summary>In the menu scene: a looping bubble starts over after its last text, a writing bubble types its text,
	/// a help message without longevity waits for its key or its action, a label follows the language.</summary>
	[Fact]
	public void bubblesLoopOrTypeHelpMessagesWaitForTheirKeyOrActionLabelsFollowTheLanguage()
	{
		startMenu();
		CharacterMessage m = Core.displayMessage("one", new GameObject("Box").transform);
		m.texts = new List<string> { "one" };
		m.looping = true;
		CharacterMessage w = Core.AddPrefab("UI/TraderMessage", Vector3.zero, Quaternion.identity).GetComponent<CharacterMessage>();
		w.destWriteText = "hello";
		w.initialize();
		HelpMessage help = Core.displayHelpMessage("help");
		help.keyToHide = "Inventory";
		run(0.1f);
		Assert.Contains(w.textMesh.text, new[] { "h", "he", "hel" });
		run(4.1f);
		Assert.True(w.textMesh.text == "hello" && m.textMesh.text == "one" && m.currentText == 0 && Core.helpMessage == help);
		key(KeyCode.Tab);
		Assert.Null(Core.helpMessage);
		help = Core.displayHelpMessage("menu");
		help.actionToDisable = HelpMessage.ActionToDisable.openContextMenu;
		help.SendMessage("tryToDisable", HelpMessage.ActionToDisable.transferItem);
		Assert.Same(help, Core.helpMessage);
		help.SendMessage("tryToDisable", HelpMessage.ActionToDisable.openContextMenu);
		Assert.Null(Core.helpMessage);

		PlayerPrefs.SetString("LanguageCode", "PL");
		tk2dTextMesh label = Core.UI.mainMenu.VideoMenu.PostFXQualityText;
		label.text = "High";
		label.GetComponent<LocalizedText>().refresh();
		Assert.Equal("Wysoka", label.text);
	}

	/// <summary>From a new game: the playlist plays, steps sound by ground and pace, a creature's idle loop and
	/// hit play and the one-shot dies, a generator plays its start, loop (muffled behind a wall) and stop, the
	/// night track starts with the night and a chase adds its combat layer, dawn brings the day playlist back.</summary>
	[Fact]
	public void J34_musicStepsCreaturesAndItemsSound()
	{
		startNewGame();
		Controller c = Core.Controller;
		c.timeChangeInterval = 1f;
		Player p = Core.Player;
		Assert.Single(AudioController.GetPlayingAudioObjects(), a => a.audioID.StartsWith("music_world_0"));
		runUntil(() => !p.performingAction);
		Input.SetKey(KeyCode.W, true);
		run(0.3f);
		Assert.True(playing("footsteps_grass").All(a => a.volume == 0.5f) && playing("walk_clothes_noises").Length > 0);
		Input.SetKey(KeyCode.LeftShift, true);
		run(1.1f);
		Assert.True(playing("footsteps_grass").All(a => a.volume == 1f) && playing("footsteps_grass").Length > 0);
		Input.SetKey(KeyCode.LeftShift, false);
		Input.SetKey(KeyCode.W, false);

		Vector3 at = p.transform.position;
		GameObject generator = Core.AddPrefab("Objects/Generator", at + new Vector3(100f, 0f, 0f), Quaternion.Euler(90f, 0f, 0f));
		GameObject wall = new GameObject("Wall");
		wall.transform.position = at + new Vector3(50f, 0f, 0f);
		wall.AddComponent<BoxCollider>().size = new Vector3(10f, 100f, 100f);
		run(0.1f);
		generator.GetComponent<Generator>().addFuel(50f);
		generator.GetComponent<Item>().switchMe();
		Assert.Single(playing("generator_start"));
		AudioObject loop = playing("generator_loop").Single();
		run(0.5f);
		Assert.True(loop.GetComponent<AudioLowPassFilter>() != null && loop.volumeItem == 0.85f);
		generator.GetComponent<Item>().switchMe();
		Assert.True(playing("generator_stop").Length == 1 && !loop.IsPlaying());

		c.CurrentTime = (int)c.nightTime - 1;
		runUntil(() => playing("music_night_1").Length > 0, 2f);
		Assert.DoesNotContain(AudioController.GetPlayingAudioObjects(), a => a.audioID.StartsWith("music_world_0") && !a.isFadingOut);
		Character zombie = Core.AddPrefab("Characters/Zombie", at + new Vector3(0f, 0f, 400f), Quaternion.Euler(90f, 180f, 0f)).GetComponent<Character>();
		run(0.1f);
		Assert.NotNull(playing("zombie_idle").Single().GetComponent<LoopingAudioObject>());
		runUntil(() => zombie.behaviour == Character.Behaviour.chasingTarget, 5f);
		Assert.True(playing("music_night_3").Length == 1 && playing("zombie_aggressive").Length == 1);
		zombie.getHit(10f, p.transform, false, true, true);
		AudioObject hit = playing("zombie_hit").Single();
		run(1.1f);
		Assert.True(hit == null);

		// Dawn stops the night track for good and brings the day playlist back.
		c.CurrentTime = (int)c.dayTime - 1;
		runUntil(() => c.CurrentTime == (int)c.dayTime, 2f);
		run(1.5f);
		Assert.DoesNotContain(AudioController.GetPlayingAudioObjects(), a => a.audioID.StartsWith("music_night") && !a.isFadingOut);
		Assert.Single(AudioController.GetPlayingAudioObjects(), a => a.audioID.StartsWith("music_world_0"));
	}

	/// <summary>Idle loops keep, crossfade or fade out and follow the sound object's enabling; a loop behind a wall is
	/// muffled and over inside ground echoes until wall and ground go; steps inside sound only on tiles and wood, running
	/// twice as loud, and on water walking or running; music layers join track 1 in time, fade out and need track 1; the
	/// night track loops through the night.</summary>
	[Fact]
	public void loopsKeepCrossfadeAndMuffleStepsFollowTheGroundMusicLayersJoinTrackOne()
	{
		startNewGame();
		Controller c = Core.Controller;
		c.timeChangeInterval = 1f;
		Player p = Core.Player;
		GameObject wall = new GameObject("Wall");
		wall.transform.position = p.transform.position + new Vector3(30f, 0f, 0f);
		wall.AddComponent<BoxCollider>().size = new Vector3(10f, 100f, 100f);
		GameObject source = new GameObject("Fire");
		source.SetActive(false);
		source.transform.position = p.transform.position + new Vector3(60f, 0f, 0f);
		CharacterSounds s = source.AddComponent<CharacterSounds>();
		s.idleLoop = "fire_loop_01";
		source.SetActive(true);
		AudioObject fire = playing("fire_loop_01").Single();
		s.playIdleLoop("fire_loop_01");
		Assert.Same(fire, s.idleAudioObject);
		GameObject floor = new GameObject("Floor");
		floor.layer = 1;
		floor.transform.position = source.transform.position;
		floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
		floor.AddComponent<Ground>();
		run(0.35f);
		Assert.True(fire.GetComponent<AudioLowPassFilter>() != null && fire.GetComponent<AudioReverbFilter>() != null);
		Object.Destroy(wall);
		Object.Destroy(floor);
		run(0.35f);
		Assert.True(fire.GetComponent<AudioLowPassFilter>() == null && fire.GetComponent<AudioReverbFilter>() == null && fire.volumeItem == 1f);
		s.playIdleLoop("generator_loop");
		Assert.True(fire.isFadingOut);
		AudioObject generator = playing("generator_loop").Single();
		s.playIdleLoop(null);
		Assert.True(!generator.IsPlaying() && s.idleAudioObject == null);
		s.playIdleLoop("fire_loop_01");
		source.SetActive(false);
		Assert.DoesNotContain(playing("fire_loop_01"), a => !a.isFadingOut);

		CharacterSounds steps = p.sounds;
		p.isInside = true;
		p.groundType = GroundType.grass;
		steps.playFootHitGround();
		Assert.Empty(playing("footsteps_grass"));
		p.groundType = GroundType.wood;
		steps.playFootHitGroundRun();
		Assert.Equal(1f, playing("footsteps_wood").Single().volume);
		p.isInside = false;
		p.groundType = GroundType.water;
		steps.playFootHitGround();
		Assert.Single(playing("footsteps_water"));
		steps.playFootHitGroundRun();
		Assert.True(playing("footsteps_water").Length == 2 && playing("footsteps_grass").Length == 0);

		c.startMusic(0.8f);
		run(0.2f);
		c.enterSecondMusicTrack();
		AudioObject track2 = playing("music_night_2").Single();
		Assert.True(track2.audioTime == c.musicTrack1.audioTime && track2.volume == 0.8f);
		run(0.2f);
		c.leaveSecondMusicTrack();
		Assert.True(track2.isFadingOut);
		c.enterCombatMusic();
		run(0.2f);
		AudioObject track1 = c.musicTrack1, track3 = c.musicTrack3;
		c.stopMusic();
		Assert.True(track1.isFadingOut && track3.isFadingOut && !c.isPlayingMusic());
		c.enterCombatMusic();
		Assert.Null(c.musicTrack3);
		c.CurrentTime = (int)c.nightTime;
		c.startNightMusic();
		track1 = c.musicTrack1;
		run(1.1f);
		Assert.True(track1 == null && c.isPlayingMusic());
	}
}
