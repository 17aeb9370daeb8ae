using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each test gets its own data folder and a fresh engine and game state, then starts
/// the game as the host does (Application.sceneBuilder = Scenes.build; LoadLevel(0)). Core's statics go
/// back to their first-launch values, as in a new run of the program.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		restart();
	}

	/// <summary>A new run of the program on the same data folder: a fresh engine, Core's first-launch statics.</summary>
	protected static void restart()
	{
		EngineLoop.Reset();
		typeof(Core).GetMethod("firstLaunch", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		Application.sceneBuilder = Scenes.build;
	}

	/// <summary>Runs frames until the condition holds, failing after the given seconds of game-loop time.</summary>
	protected static void runUntil(Func<bool> condition, float seconds = 30f)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (!condition())
		{
			Assert.True(Time.realtimeSinceStartup < end, "condition not reached in time");
			EngineLoop.Step();
		}
	}

	protected static void run(float seconds) => EngineLoop.Run(seconds);

	/// <summary>What the game logs to the console while the action runs.</summary>
	protected static string logOf(Action act)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { act(); } finally { Console.SetOut(console); }
		return log.ToString();
	}

	/// <summary>
	/// Starts the game at the menu scene and waits for the intro to open the main menu. On a first launch
	/// the menu opens the gamma box, which is closed as a user does.
	/// </summary>
	protected static void startMenu()
	{
		Application.LoadLevel(0);
		runUntil(() => Core.UI != null && Core.UI.mainMenu != null && Core.UI.mainMenu.gameObject.activeInHierarchy && !Core.forbidInputs);
		EngineLoop.Step();
		if (Core.UI.mainMenu.gammaBox.activeSelf)
			press(Core.UI.mainMenu.gammaBox.transform.Find("Yes").gameObject);
	}

	/// <summary>
	/// Starts at the menu and plays a new game in the first profile slot (empty in the test's fresh data
	/// folder) as a user does, through the Buttons' functions: Play, the slot, the skip-prologue switch
	/// (when asked), Play. Runs until the world is generated, the player is active at his spawn and
	/// inputs are released.
	/// </summary>
	protected static void startNewGame(bool skipTutorial = true)
	{
		startMenu();
		MainMenu menu = Core.UI.mainMenu;
		press(menu.playBtn);
		press(menu.profilesMenu.GetComponentInChildren<GameProfileBtn>().gameObject);
		if (skipTutorial)
			press(menu.gameProfileAdvanced.transform.Find("SkipPrologueBtn").gameObject);
		press(menu.gameProfileAdvanced.transform.Find("Play").gameObject);
		runUntil(() => Core.WorldGenerator != null && Core.WorldGenerator.finished && !Core.forbidInputs && Time.timeScale == 1f, skipTutorial ? 30f : 120f);
	}

	/// <summary>
	/// Restarts the program on the same data folder (engine reset, then the menu) and plays the saved game of the
	/// first profile slot.
	/// </summary>
	protected static void loadGame()
	{
		restart();
		startMenu();
		playSavedGame();
	}

	/// <summary>
	/// From the main menu plays the first profile slot as a user does: Play, the slot, Play. The slot must hold a
	/// saved game: the profile turns active on a save that writes it (Save(true, true, false), as dawn does), not on
	/// the new game's first save. Runs until the load is finished: loadingGame cleared, the player active, inputs released.
	/// </summary>
	protected static void playSavedGame()
	{
		MainMenu menu = Core.UI.mainMenu;
		press(menu.playBtn);
		GameProfileBtn slot = menu.profilesMenu.GetComponentInChildren<GameProfileBtn>();
		Assert.True(slot.profile.Active, "no saved game in the first profile");
		press(slot.gameObject);
		press(menu.gameProfileAdvanced.transform.Find("Play").gameObject);
		runUntil(() => Core.WorldGenerator != null && Core.WorldGenerator.finished && !Core.loadingGame && Core.Player.gameObject.activeSelf && !Core.forbidInputs && Time.timeScale == 1f);
	}

	/// <summary>A click on a menu button: the function Button.Update sends on a click, then one frame.</summary>
	protected static void press(GameObject button)
	{
		button.SendMessage(button.GetComponent<Button>().function, false);
		EngineLoop.Step();
	}

	/// <summary>The mouse moves over a UI point (screen x, y are UI world x, z), a frame for the hover, then a short click.</summary>
	protected static void click(Vector3 at)
	{
		Input.mousePosition = new Vector3(at.x, at.z, 0f);
		EngineLoop.Step();
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		EngineLoop.Step();
	}

	/// <summary>
	/// The mouse moves over a world point: frame by frame it is put back over the point while the main
	/// camera (looking straight down) leans toward it, until it stays there.
	/// </summary>
	protected static void point(Vector3 world)
	{
		Camera cam = Core.CamMain.GetComponent<Camera>();
		float aspect = (float)Screen.width / Screen.height;
		runUntil(() => {
			Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
			Vector3 to = new Vector3((local.x / (cam.orthographicSize * aspect) + 1f) / 2f * Screen.width, (local.y / cam.orthographicSize + 1f) / 2f * Screen.height, 0f);
			bool still = (to - Input.mousePosition).sqrMagnitude < 1f;
			Input.mousePosition = to;
			return still;
		}, 5f);
	}

	/// <summary>A short click on a world point: the mouse over it, a click, then time for the game to react.</summary>
	protected static void use(Vector3 at, float settle = 0.4f)
	{
		point(at);
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		EngineLoop.Step();
		if (settle > 0f)
			run(settle);
	}

	/// <summary>A key pressed for one frame and let go.</summary>
	protected static void key(KeyCode k)
	{
		Input.SetKey(k, true);
		EngineLoop.Step();
		Input.SetKey(k, false);
		EngineLoop.Step();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
