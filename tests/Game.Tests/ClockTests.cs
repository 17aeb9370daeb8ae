using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ClockTests : GameTest
{
	static Color ambient() => (Color)((Dictionary<string, object>)typeof(Shader).GetField("globals", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))["_AmbientColor"];

	/// <summary>From a new game the clock runs a whole day and night: clock text, ambient, the night warning and start, the gift, dawn's save and the new day.</summary>
	[Fact]
	public void J8_aNewGameRunsAFullDayAndNight()
	{
		startNewGame();
		Controller c = Core.Controller;
		int nights = 0, newDays = 0, dayStarts = 0;
		c.onNightStart += () => nights++;
		c.onNewDay += () => newDays++;
		c.onDayStart += () => dayStarts++;
		string sav = Path.Combine(dataPath, "prof1", "sav.dat");
		DateTime firstSave = File.GetLastWriteTimeUtc(sav);
		Assert.Equal(1, c.day);
		// The clock stands still while dreaming or in an outside location.
		int now = c.CurrentTime;
		Core.dreams.dreaming = true;
		run(0.2f);
		Core.dreams.dreaming = false;
		Core.outsideLocations.playerInOutsideLocation = true;
		run(0.2f);
		Core.outsideLocations.playerInOutsideLocation = false;
		Assert.Equal(now, c.CurrentTime);

		runUntil(() => c.CurrentTime == 900);
		Assert.Equal(new Color(1, 1, 1, 1), ambient());
		runUntil(() => c.CurrentTime == c.nightTime - 150);
		CharacterMessage warning = Core.Player.GetComponentInChildren<CharacterMessage>();
		Assert.Equal(Language.Get("Playermsg_nightComing", "UI"), warning.textMesh.text);
		runUntil(() => c.CurrentTime == c.nightTime);
		Assert.Equal("time: 20:00", Core.UI.clock.text);
		Assert.Equal(1, nights);
		Assert.NotNull(Core.nightScenarios.currentScenario);
		runUntil(() => c.CurrentTime == 1200);
		Assert.True(ambient().r < 0.1f);
		int karma = Core.flags.karmaPoints;
		runUntil(() => c.CurrentTime == 0);
		Assert.Equal(1, newDays);
		Assert.Equal("time: 08:00", Core.UI.clock.text);
		Assert.Equal(1, c.day);

		runUntil(() => c.CurrentTime == c.dayTime);
		// The pre-dawn minute left the forest's gift at the base and the karma.
		Inventory gift = GameObject.Find("NightGift").GetComponent<Inventory>();
		Assert.Equal(2, gift.getAllItems("exp_bio2_nightMushroom_01").Sum(i => i.amount));
		Assert.Single(gift.getAllItems("note_nightGiftMushroom_01"));
		Assert.True(Core.flags.isFlagTrue("player_hadNightGift"));
		Assert.Equal(karma + 20, Core.flags.karmaPoints);
		// Dawn: the new day, its event and the save.
		Assert.Equal(2, c.day);
		Assert.Equal(1, dayStarts);
		Assert.True(File.GetLastWriteTimeUtc(sav) > firstSave);
		Assert.True(Core.currentProfile.Active);
		Assert.Equal(2, Core.currentProfile.day);
		Assert.Equal("time: 12:00", Core.UI.clock.text);
		run(0.1f);
		Assert.Equal(Language.Get("Day", "UI") + " 2", Core.UI.transform.Find("DayNotifier").GetComponent<tk2dTextMesh>().text);
	}

	static bool playing(string audio) => AudioController.GetPlayingAudioObjects().Any(a => a.audioID.StartsWith(audio));
	static int drops() => UnityEngine.Object.FindObjectsOfType<PlayAndDie>().Length;

	/// <summary>A rain from a new game: scheduled ahead, clouds and far lightning, rain with drops and lightning, its end; loaded back mid-rain.</summary>
	[Fact]
	public void J9_rainWithLightningRunsAndComesBackWithALoadedGame()
	{
		startNewGame();
		Controller c = Core.Controller;
		Rain r = Core.rain;
		// Day 1 schedules the rain 400-600 minutes ahead of the start (360) but has none.
		Assert.False(r.rainToday);
		Assert.InRange(r.timeToStart, 760, 959);
		Assert.InRange(r.timeToStart - r.preRainLightningTime, 10, 29);
		// Day 2's midnight rolls the day's rain: make it a rainy day with far lightning, then go to just before.
		c.setDay(2);
		c.CurrentTime = 1439;
		runUntil(() => c.CurrentTime == 0);
		r.rainToday = r.preRainLightning = true;
		c.CurrentTime = (int)r.preRainLightningTime - 1;
		runUntil(() => c.CurrentTime == r.preRainLightningTime);
		Assert.True(r.rainClouds.gameObject.activeSelf);
		Assert.True(playing("thunder_veryFar"));

		runUntil(() => r.Raining);
		int start = c.CurrentTime, duration = (int)r.duration;
		Assert.Equal(r.timeToStart, start);
		Assert.Equal("rain_overlay", Core.UI.rainOverlay.name);
		Assert.Equal("rain_heavy_outside", r.rainAO.audioID);
		run(1.2f);
		Assert.True(drops() > 0);
		// Indoors no drop falls.
		GameObject floor = new GameObject("Floor");
		floor.layer = 1;
		floor.transform.position = Core.CamMain.transform.position + new Vector3(0, 100 - Core.CamMain.transform.position.y, 0);
		floor.AddComponent<BoxCollider>().size = new Vector3(10000, 10, 10000);
		floor.AddComponent<Ground>();
		run(1.5f);
		Assert.Equal(0, drops());
		UnityEngine.Object.Destroy(floor);

		float strike = r.lightningTime;
		runUntil(() => c.CurrentTime == strike);
		Assert.True(Core.Lightning.striking);
		Assert.True(playing("thunder_"));
		Assert.InRange((r.lightningTime - strike + 1440) % 1440, 10, 49);
		run(0.05f);
		Assert.True(Core.Lightning.GetComponent<Camera>().backgroundColor.r > 0);
		Core.saveManager.Save(true, true, true);
		float savedLightning = r.lightningTime;

		runUntil(() => !r.Raining);
		Assert.Equal(start + duration + 1, c.CurrentTime);
		Assert.False(r.rainToday);
		run(4.1f);
		Assert.True(Core.UI.rainOverlay == null);

		// The game saved during the rain loads with its clouds, overlay and lightning time.
		EngineLoop.Reset();
		startMenu();
		press(Core.UI.mainMenu.playBtn);
		press(Core.UI.mainMenu.profilesMenu.GetComponentInChildren<GameProfileBtn>().gameObject);
		press(Core.UI.mainMenu.gameProfileAdvanced.transform.Find("Play").gameObject);
		runUntil(() => Core.WorldGenerator != null && Core.WorldGenerator.finished && !Core.loadingGame && !Core.forbidInputs);
		Assert.True(Core.rain.Raining);
		Assert.True(Core.rain.rainClouds.gameObject.activeSelf);
		Assert.Equal("rain_overlay", Core.UI.rainOverlay.name);
		Assert.Equal(savedLightning, Core.rain.lightningTime);
		// A rain over midnight keeps its lightning: a strike at 1435 schedules the next one early the next day.
		r = Core.rain;
		c = Core.Controller;
		r.timeToStart = 1300;
		r.lightningTime = 1435;
		c.CurrentTime = 1434;
		runUntil(() => c.CurrentTime == 1435);
		float next = r.lightningTime;
		Assert.InRange(next, 5, 44);
		runUntil(() => c.CurrentTime == next);
		Assert.NotEqual(next, r.lightningTime);
	}

	/// <summary>The time queries and the clock text and ambient mapping, on a Controller with the shipped settings.</summary>
	[Fact]
	public void theTimeQueriesAnswerAsTheirDocsSay()
	{
		Controller c = new GameObject("Core").AddComponent<Controller>();
		c.day = 2;
		c.CurrentTime = 1400;
		// A day of -1 is any day; a day offset wraps (360 - 400 = 1400); night + 360 = 1440 never matches.
		Assert.True(c.isCurrentTime(new TimeAndDay(1400, -1)));
		Assert.False(c.isCurrentTime(new TimeAndDay(1400, 3)));
		Assert.True(c.isCurrentTime(new TimeOfDay(Daytime.day, -400)));
		Assert.False(c.isCurrentTime(new TimeOfDay(Daytime.none, 0)));
		// Signed distances that count days, or a target more than 300 behind as tomorrow.
		Assert.Equal(140, c.currentTimeDifference(new TimeAndDay(100, 3)));
		Assert.Equal(140, c.currentTimeDifference(100));
		Assert.Equal(-200, c.currentTimeDifference(1200));
		Assert.Equal(1440, c.getElapsedTime(1400));
		c.CurrentTime = 0;
		Assert.False(c.isCurrentTime(new TimeOfDay(Daytime.night, 360)));
		Assert.Equal(140, c.getElapsedTime(1300));
		// The clock: 08:00 at midnight, 20:00 at nightfall, back round to 08:00.
		Assert.Equal("time: 08:00", c.toNormalTime(0));
		Assert.Equal("time: 14:00", c.toNormalTime(540));
		Assert.Equal("time: 20:00", c.toNormalTime(1080));
		Assert.Equal("time: 07:58", c.toNormalTime(1439));
		// The ambient mixes the keys around the minute.
		Core.AmbientColors = new List<AmbientColor> { new AmbientColor { time = 300, color = Color.black }, new AmbientColor { time = 400, color = Color.white } };
		c.CurrentTime = 350;
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), ambient());
	}

	/// <summary>
	/// The camera follows and leans, snapped to whole units; view culling follows the player across the world and
	/// tracks a moving object by its node; shakes restart; parallax, light area and light mask.
	/// </summary>
	[Fact]
	public void J10_cameraAndCullingFollowThePlayer()
	{
		startNewGame();
		WorldGrid grid = Core.WorldGrid;
		Transform cam = Core.CamMain.transform, player = Core.Player.transform;
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Func<Vector3, WorldGrid.Node, bool> near = (p, n) => Mathf.Abs(p.x - n.position.x) <= Screen.width + 500 && Mathf.Abs(p.z - n.position.y) <= Screen.height + 500;
		Action<Vector3> culledAround = p => Assert.All(grid.currentGrid.nodes, n => Assert.Equal(near(p, n), n.entered));
		run(2f);
		Vector3 from = player.position, to = from + new Vector3(6000, 0, 6000);
		culledAround(from);
		GameObject shown = grid.currentGrid.nodes.First(n => near(from, n) && !near(to, n) && n.cullables.Any(x => x.type == WorldGrid.Cullable.Type.normal)).cullables[0].GO;
		GameObject hidden = grid.currentGrid.nodes.First(n => near(to, n) && n.cullables.Count > 0).cullables[0].GO;
		Assert.True(shown.activeSelf);
		Assert.False(hidden.activeSelf);
		Assert.True(Mathf.Abs(cam.position.x - from.x) < 16 && Mathf.Abs(cam.position.z - from.z) < 16);
		// A creature-like moveable waits hidden in a node away from the player, as spawned ones do.
		GameObject mover = new GameObject("Mover");
		mover.transform.position = to + new Vector3(600, 0, 0);
		grid.registerToNode(mover, WorldGrid.Cullable.Type.moveable);
		mover.SetActive(false);

		Core.Player.teleportTo(to);
		run(2f);
		culledAround(to);
		Assert.False(shown.activeSelf);
		Assert.True(hidden.activeSelf);
		Assert.True(mover.activeSelf);
		Assert.True(Mathf.Abs(cam.position.x - to.x) < 16 && Mathf.Abs(cam.position.z - to.z) < 16);
		Assert.Equal(Mathf.Round(cam.position.x), cam.position.x);
		// The moveable is re-homed to the node it moves to, and hidden in one the player has not entered.
		mover.transform.position = to + new Vector3(1200, 0, 0);
		run(1.2f);
		Assert.Same(grid.getNode(mover.transform.position), mover.GetComponent<CullableObject>().node);
		mover.transform.position = to + new Vector3(5000, 0, 0);
		run(1.2f);
		Assert.Same(grid.getNode(mover.transform.position), mover.GetComponent<CullableObject>().node);
		Assert.False(mover.activeSelf);

		// The camera leans toward the mouse: at the right edge by half the width over the see distance.
		Input.mousePosition = new Vector3(Screen.width, Screen.height / 2, 0);
		run(2f);
		float lean = Screen.width / Core.CamMain.seeDistance / 2;
		Assert.InRange(cam.position.x - to.x, lean - 16, lean + 16);
		// FixedUpdate and Update give the same centre: the camera's own.
		Vector3 before = cam.position;
		Core.CamMain.SendMessage("FixedUpdate");
		Assert.Equal(new Vector3(before.x, 0, before.z), Core.CamMain.center);
		// Shaking: a second call restarts the timer; one of strength 0 stops the jitter.
		Core.CamMain.shake(0.1f, 50);
		run(0.05f);
		Core.CamMain.shake(0.3f, 50);
		run(0.2f);
		before = cam.position;
		EngineLoop.Step();
		Assert.NotEqual(before, cam.position);
		Core.CamMain.shake(5f, 0);
		run(2f);
		before = cam.position;
		EngineLoop.Step();
		Assert.Equal(before, cam.position);

		// A parallax layer moves against the camera's offset from its anchor, by 1/ease (+-10%).
		GameObject para = new GameObject("Parallax");
		para.SetActive(false);
		para.transform.position = cam.position + new Vector3(1000, -cam.position.y, 500);
		Transform layer = new GameObject("Layer").transform;
		para.AddComponent<Parallax>().objs.Add(new Parallax.ParallaxObject { transform = layer, ease = 10 });
		para.SetActive(true);
		EngineLoop.Step();
		Vector3 anchor = para.transform.position, camOff = Core.CamMain.center - new Vector3(anchor.x, 0, anchor.z);
		Assert.InRange((anchor.x - layer.position.x) / camOff.x, 1 / 11f, 1 / 9f);
		Assert.InRange((anchor.z - layer.position.z) / camOff.z, 1 / 11f, 1 / 9f);

		// A light area marks the player lit; leaving clears the touch only.
		LightArea area = new GameObject("LightArea").AddComponent<LightArea>();
		area.SendMessage("OnTriggerEnter", Core.Player.GetComponent<Collider>());
		Assert.True(Core.Player.touchedByLight && Core.Player.isInLight);
		area.SendMessage("OnTriggerExit", Core.Player.GetComponent<Collider>());
		Assert.False(Core.Player.touchedByLight);
		Assert.True(Core.Player.isInLight);
		// A light mask fades up to the ambient background's red, and out to nothing.
		GameObject maskGO = new GameObject("LightMask");
		tk2dClippedSprite maskSprite = maskGO.AddComponent<tk2dClippedSprite>();
		maskSprite.color = new Color(1, 1, 1, 0);
		maskGO.AddComponent<LightMask>().showing = true;
		Core.ambientCamera.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 1);
		run(2.5f);
		Assert.InRange(maskSprite.color.a, 0.5f, 0.51f);
		maskGO.GetComponent<LightMask>().showing = false;
		run(2f);
		Assert.True(maskSprite.color.a <= 0.001f);
	}
}
