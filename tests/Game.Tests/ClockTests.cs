using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ClockTests : GameTest
{
	static Color ambient() => Shader.GetGlobalColor("_AmbientColor");
	static bool playing(string audio) => AudioController.GetPlayingAudioObjects().Any(a => a.audioID.StartsWith(audio));
	static int drops() => UnityEngine.Object.FindObjectsOfType<PlayAndDie>().Length;

	/// <summary>A new game's day and night: clock text, ambient, night warning and start, the gift, dawn's save and day.</summary>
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
		runUntil(() => c.CurrentTime == 900);
		Assert.Equal(new Color(1, 1, 1, 1), ambient());
		runUntil(() => c.CurrentTime == c.nightTime - 150);
		Assert.Equal(Language.Get("Playermsg_nightComing", "UI"), Core.Player.GetComponentInChildren<CharacterMessage>().textMesh.text);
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

		runUntil(() => c.CurrentTime == c.dayTime);
		// The pre-dawn minute left the forest's gift at the base, and the karma.
		Inventory gift = GameObject.Find("NightGift").GetComponent<Inventory>();
		Assert.Equal(2, gift.getAllItems("exp_bio2_nightMushroom_01").Sum(i => i.amount));
		Assert.Single(gift.getAllItems("note_nightGiftMushroom_01"));
		Assert.True(Core.flags.isFlagTrue("player_hadNightGift"));
		Assert.Equal(karma + 20, Core.flags.karmaPoints);
		Assert.Equal(2, c.day);
		Assert.Equal(1, dayStarts);
		Assert.True(File.GetLastWriteTimeUtc(sav) > firstSave);
		Assert.Equal(2, Core.currentProfile.day);
		run(0.1f);
		Assert.Equal(Language.Get("Day", "UI") + " 2", Core.UI.transform.Find("DayNotifier").GetComponent<tk2dTextMesh>().text);
	}

	/// <summary>The time queries, clock text and ambient mix as their docs say, with the shipped settings.</summary>
	[Fact]
	public void theTimeQueriesAnswerAsTheirDocsSay()
	{
		Controller c = new GameObject("Core").AddComponent<Controller>();
		c.day = 2;
		c.CurrentTime = 1400;
		Assert.True(c.isCurrentTime(new TimeAndDay(1400, -1)));
		Assert.False(c.isCurrentTime(new TimeAndDay(1400, 3)));
		Assert.True(c.isCurrentTime(new TimeOfDay(Daytime.day, -400)));
		Assert.False(c.isCurrentTime(new TimeOfDay(Daytime.none, 0)));
		Assert.Equal(140, c.currentTimeDifference(new TimeAndDay(100, 3)));
		Assert.Equal(140, c.currentTimeDifference(100));
		Assert.Equal(-200, c.currentTimeDifference(1200));
		Assert.Equal(0, c.getElapsedTime(1400));
		c.CurrentTime = 0;
		Assert.False(c.isCurrentTime(new TimeOfDay(Daytime.night, 360)));
		Assert.True(c.isCurrentTime(new TimeOfDay(Daytime.night, 340)));
		Assert.Equal(140, c.getElapsedTime(1300));
		Assert.Equal("time: 14:00", c.toNormalTime(550));
		Assert.Equal("time: 08:00", c.toNormalTime(1440));
		Core.AmbientColors = new List<AmbientColor> { new AmbientColor { time = 300, color = Color.black }, new AmbientColor { time = 400, color = Color.white } };
		c.CurrentTime = 350;
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), ambient());
		// Minutes added or taken roll over every whole day.
		TimeAndDay t = new TimeAndDay(1000, 1);
		t.addMinutes(440);
		Assert.Equal((2, 0), (t.day, t.time));
		t.addMinutes(2 * 1440 + 60);
		Assert.Equal((4, 60), (t.day, t.time));
		t.addMinutes(-1600);
		Assert.Equal((2, 1340), (t.day, t.time));
	}

	/// <summary>A rainy day from a new game: clouds and far thunder before it, the rain at its time with its overlay, sound and drops, lightning, its end.</summary>
	[Fact]
	public void J9_aRainyDayBringsCloudsAndThunderThenRainAndLightningUntilItsEnd()
	{
		startNewGame();
		Controller c = Core.Controller;
		Rain r = Core.rain;
		Assert.False(r.rainToday);
		Assert.InRange(r.timeToStart, 760, 959);
		Assert.InRange(r.timeToStart - r.preRainLightningTime, 10, 29);
		// Day 2's midnight rolls the day's rain: take it as rainy with far lightning, then go to just before.
		c.setDay(2);
		c.CurrentTime = 1439;
		runUntil(() => c.CurrentTime == 0);
		r.rainToday = r.preRainLightning = true;
		c.CurrentTime = (int)r.preRainLightningTime - 1;
		runUntil(() => c.CurrentTime == r.preRainLightningTime);
		Assert.True(r.rainClouds.gameObject.activeSelf);
		Assert.True(playing("thunder_veryFar") && (Core.Lightning.striking || Core.Lightning.strength > 0));

		runUntil(() => r.Raining);
		int start = c.CurrentTime, duration = (int)r.duration;
		Assert.Equal(r.timeToStart, start);
		Assert.Equal("rain_overlay", Core.UI.rainOverlay.name);
		Assert.Equal("rain_heavy_outside", r.rainAO.audioID);
		run(1.2f);
		Assert.True(drops() > 0);
		float strike = r.lightningTime;
		runUntil(() => c.CurrentTime == strike);
		Assert.True(Core.Lightning.striking && playing("thunder_"));
		Assert.InRange((r.lightningTime - strike + 1440) % 1440, 10, 49);
		run(0.05f);
		Assert.True(Core.Lightning.GetComponent<Camera>().backgroundColor.r > 0);

		runUntil(() => !r.Raining);
		Assert.Equal(start + duration + 1, c.CurrentTime);
		run(4.1f);
		Assert.True(Core.UI.rainOverlay == null);
	}

	/// <summary>The clock stands still while dreaming or in an outside location. A rain drops nothing under a roof,
	/// comes back with a game loaded mid-rain, and keeps its lightning over midnight.</summary>
	[Fact]
	public void theClockStandsStillInDreamsAndOutsideLocations_aRainIsDryIndoorsComesBackWithALoadAndKeepsItsLightningOverMidnight()
	{
		startNewGame();
		Controller c = Core.Controller;
		int now = c.CurrentTime;
		Core.dreams.dreaming = true;
		run(0.2f);
		Core.dreams.dreaming = false;
		Core.outsideLocations.playerInOutsideLocation = true;
		run(0.2f);
		Core.outsideLocations.playerInOutsideLocation = false;
		Assert.Equal(now, c.CurrentTime);
		// Set on again, the clock keeps its pace.
		run(0.2f);
		int pace = c.CurrentTime - now;
		c.DoUpdateTime = true;
		now = c.CurrentTime;
		run(0.2f);
		Assert.InRange(c.CurrentTime - now, pace - 1, pace + 1);

		Rain r = Core.rain;
		r.rainToday = true;
		c.CurrentTime = (int)r.timeToStart - 1;
		runUntil(() => r.Raining);
		GameObject floor = new GameObject("Floor");
		floor.layer = 1;
		floor.transform.position = new Vector3(Core.CamMain.transform.position.x, 100, Core.CamMain.transform.position.z);
		floor.AddComponent<BoxCollider>().size = new Vector3(10000, 10, 10000);
		floor.AddComponent<Ground>();
		run(1.5f);
		Assert.Equal(0, drops());
		UnityEngine.Object.Destroy(floor);
		Core.saveManager.Save(true, true, true);
		float savedLightning = r.lightningTime;

		loadGame();
		r = Core.rain;
		c = Core.Controller;
		Assert.True(r.Raining && r.rainClouds.gameObject.activeSelf);
		Assert.Equal("rain_overlay", Core.UI.rainOverlay.name);
		Assert.Equal(savedLightning, r.lightningTime);
		// A rain over midnight keeps its lightning: a strike at 1435 schedules the next one early the next day.
		r.timeToStart = 1300;
		r.lightningTime = 1435;
		c.CurrentTime = 1434;
		runUntil(() => c.CurrentTime == 1435);
		float next = r.lightningTime;
		Assert.InRange(next, 5, 44);
		runUntil(() => c.CurrentTime == next);
		Assert.NotEqual(next, r.lightningTime);
	}

	/// <summary>From a new game the camera and the culling follow the player across the world: the nodes near him entered with their objects shown, the others left and hidden.</summary>
	[Fact]
	public void J10_theCameraAndTheCullingFollowThePlayerAcrossTheWorld()
	{
		startNewGame();
		WorldGrid grid = Core.WorldGrid;
		Transform cam = Core.CamMain.transform;
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Func<Vector3, WorldGrid.Node, bool> near = (p, n) => Mathf.Abs(p.x - n.position.x) <= Screen.width + 500 && Mathf.Abs(p.z - n.position.y) <= Screen.height + 500;
		Action<Vector3> followed = p => {
			Assert.All(grid.currentGrid.nodes, n => Assert.Equal(near(p, n), n.entered));
			Assert.True(Mathf.Abs(cam.position.x - p.x) < 16 && Mathf.Abs(cam.position.z - p.z) < 16);
		};
		run(2f);
		Vector3 from = Core.Player.transform.position, to = from + new Vector3(6000, 0, 6000);
		followed(from);
		GameObject shown = grid.currentGrid.nodes.First(n => near(from, n) && !near(to, n) && n.cullables.Count > 0).cullables[0].GO;
		GameObject hidden = grid.currentGrid.nodes.First(n => near(to, n) && n.cullables.Count > 0).cullables[0].GO;
		Assert.True(shown.activeSelf && !hidden.activeSelf);

		Core.Player.teleportTo(to);
		run(2f);
		followed(to);
		Assert.True(!shown.activeSelf && hidden.activeSelf);
	}

	/// <summary>A moveable waits hidden until its node is entered, then is tracked by its node and hidden in one not entered;
	/// the camera keeps whole units, leans toward the mouse and shakes.</summary>
	[Fact]
	public void aMoveableIsCulledByItsNode_theCameraKeepsWholeUnitsLeansAndShakes()
	{
		startNewGame();
		WorldGrid grid = Core.WorldGrid;
		Transform cam = Core.CamMain.transform;
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Vector3 to = Core.Player.transform.position + new Vector3(6000, 0, 6000);
		// A moveable waits hidden away from the player, as spawned creatures do.
		GameObject mover = new GameObject("Mover");
		mover.transform.position = to + new Vector3(600, 0, 0);
		grid.registerToNode(mover, WorldGrid.Cullable.Type.moveable);
		mover.SetActive(false);

		Core.Player.teleportTo(to);
		run(2f);
		Assert.True(mover.activeSelf);
		Assert.Equal(Mathf.Round(cam.position.x), cam.position.x);
		mover.transform.position = to + new Vector3(1200, 0, 0);
		run(1.2f);
		Assert.Same(grid.getNode(mover.transform.position), mover.GetComponent<CullableObject>().node);
		mover.transform.position = to + new Vector3(5000, 0, 0);
		run(1.2f);
		Assert.Same(grid.getNode(mover.transform.position), mover.GetComponent<CullableObject>().node);
		Assert.False(mover.activeSelf);
		// Settled, the camera stands on the player to the unit.
		Vector3 gap = cam.position - Core.Player.transform.position;
		Assert.True(Mathf.Abs(gap.x) <= 1f && Mathf.Abs(gap.z) <= 1f);

		Input.mousePosition = new Vector3(Screen.width, Screen.height / 2, 0);
		run(2f);
		float lean = Screen.width / Core.CamMain.seeDistance / 2;
		Assert.InRange(cam.position.x - to.x, lean - 16, lean + 16);
		// FixedUpdate and Update give the same centre: the camera's own.
		Vector3 before = cam.position;
		Core.CamMain.SendMessage("FixedUpdate");
		Assert.Equal(new Vector3(before.x, 0, before.z), Core.CamMain.center);
		// A second shake restarts the timer; one of strength 0 stops the jitter.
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
	}

	/// <summary>A parallax layer moves against the camera; a light area lights the player in it; a light mask fades in and out.</summary>
	[Fact]
	public void aParallaxLayerMovesAgainstTheCamera_lightAreasLightThePlayer_lightMasksFade()
	{
		startNewGame();
		Transform cam = Core.CamMain.transform;
		// A parallax layer moves against the camera's offset from its anchor by 1/ease (+-10%).
		GameObject para = new GameObject("Parallax");
		para.SetActive(false);
		para.transform.position = new Vector3(cam.position.x + 1000, 0, cam.position.z);
		Transform layer = new GameObject("Layer").transform;
		para.AddComponent<Parallax>().objs.Add(new Parallax.ParallaxObject { transform = layer, ease = 10 });
		para.SetActive(true);
		EngineLoop.Step();
		Assert.InRange((para.transform.position.x - layer.position.x) / (Core.CamMain.center.x - para.transform.position.x), 1 / 11f, 1 / 9f);

		GameObject area = new GameObject("LightArea");
		area.transform.position = Core.Player.transform.position;
		area.AddComponent<BoxCollider>().isTrigger = true;
		area.AddComponent<LightArea>();
		EngineLoop.Step();
		Assert.True(Core.Player.touchedByLight && Core.Player.isInLight);
		area.transform.position += new Vector3(500f, 0f, 0f);
		EngineLoop.Step();
		Assert.True(!Core.Player.touchedByLight && !Core.Player.isInLight);
		// A light mask fades up to the ambient background's red, and out.
		tk2dClippedSprite mask = new GameObject("LightMask").AddComponent<tk2dClippedSprite>();
		mask.color = new Color(1, 1, 1, 0);
		mask.gameObject.AddComponent<LightMask>().showing = true;
		run(3f);
		Assert.InRange(mask.color.a, 0.7f, 0.71f);
		mask.GetComponent<LightMask>().showing = false;
		run(2.5f);
		Assert.True(mask.color.a <= 0.001f);
	}
}
