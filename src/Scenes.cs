using System.Reflection;
using UnityEngine;

/// <summary>
/// Composes the game's scenes in code when the engine loads them (there are no scene files): the
/// world scenes, the menu scene (any other name), and location scenes loaded additively. The
/// object tagged "Core" comes first, so Core's Awake runs before the others.
/// </summary>
public static class Scenes
{
	static float w { get { return Screen.width; } }
	static float h { get { return Screen.height; } }

	public static void build(string name, bool additive)
	{
		if (additive) {
			new GameObject(name).AddComponent<Location>();
			return;
		}
		bool world = name == "nowySwiat_zborderami_2" || name.EndsWith("_randomWorld");
		buildCore(world);
		obj("SaveManager").AddComponent<SaveManager>();
		obj("InputScript").AddComponent<InputScript>();
		buildCameras(world);
		buildUI(world);
	}

	#region helpers

	static GameObject obj(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (!active)
			go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject obj(string name, GameObject parent, float x = 0f, float z = 0f, bool active = true)
	{
		GameObject go = obj(name, parent.transform, active);
		go.transform.localPosition = new Vector3(x, 0f, z);
		return go;
	}

	static tk2dTextMesh text(string name, GameObject parent, string content = "", float x = 0f, float z = 0f, bool active = true)
	{
		tk2dTextMesh mesh = obj(name, parent, x, z, active).AddComponent<tk2dTextMesh>();
		mesh.text = content;
		return mesh;
	}

	static tk2dSprite sprite(string name, GameObject parent, Color color, bool active = true)
	{
		tk2dSprite s = obj(name, parent, 0f, 0f, active).AddComponent<tk2dSprite>();
		s.color = color;
		return s;
	}

	/// <summary>A clickable text: what Button.Update raycasts from the UI camera.</summary>
	static GameObject button(string name, GameObject parent, string function, float x = 0f, float z = 0f, bool active = true)
	{
		GameObject go = text(name, parent, name, x, z, active).gameObject;
		go.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 30f);
		go.AddComponent<Button>().function = function;
		return go;
	}

	static OptionsSlider slider(string name, GameObject parent, float z, string playerPrefsKey = "")
	{
		GameObject go = obj(name, parent, 0f, z);
		go.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 20f);
		OptionsSlider s = go.AddComponent<OptionsSlider>();
		s.button = obj("Button", go).transform;
		s.playerPrefsKey = playerPrefsKey;
		return s;
	}

	static GameObject instance(string path, Transform parent)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load(path, typeof(GameObject)));
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>Sets a [SerializeField] private field, as a scene file would.</summary>
	static void serialized(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	#endregion

	static void buildCore(bool world)
	{
		GameObject core = obj("Core");
		core.tag = "Core";
		core.AddComponent<Core>();
		Controller controller = core.AddComponent<Controller>();
		if (world) {
			serialized(controller, "doUpdateTime", true);
			serialized(controller, "playMusic", true);
			serialized(controller, "currentTime", 360);
		}
		instance("ItemsDatabase", core.transform);
		instance("JournalDatabase", core.transform);
		GameObject scripts = obj("Scripts", core.transform);
		scripts.AddComponent<Rain>();
		scripts.AddComponent<Events>();
	}

	static Camera camera(string name, Transform parent)
	{
		return obj(name, parent).AddComponent<Camera>();
	}

	static void buildCameras(bool world)
	{
		GameObject camMainGO = obj("CamMain");
		camMainGO.AddComponent<Camera>();
		CamMain camMain = camMainGO.AddComponent<CamMain>();
		camMain.FOVCam = camera("FOVCam", camMainGO.transform);
		camMain.AmbientCam = camera("AmbientCam", camMainGO.transform);
		camMain.LightCam = camera("LightCam", camMainGO.transform);
		camMain.LightningCam = camera("LightningCam", camMainGO.transform);
		camMain.TopMaskCam = camera("TopMaskCam", camMainGO.transform);

		// The UI camera looks down on the UI plane, one world unit a pixel: screen (x, y) is world (x, z).
		Camera camUI = camera("CamUI", null);
		camUI.orthographicSize = h / 2f;
		camUI.transform.position = new Vector3(w / 2f, 2500f, h / 2f);
		camUI.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
	}

	static void buildUI(bool world)
	{
		GameObject go = obj("UI");
		go.transform.position = new Vector3(0f, 1900f, 0f);
		UI ui = go.AddComponent<UI>();
		ui.alphaVersionTxt = text("AlphaVersion", go);
		ui.blackScreen = sprite("BlackScreen", go, new Color(0f, 0f, 0f, 0f), false).gameObject;
		ui.blackScreenTop = sprite("BlackScreenTop", go, new Color(0f, 0f, 0f, 0f)).gameObject;
		ui.journal = obj("Journal", go, 0f, 0f, false).AddComponent<Journal>();
		ui.closeCurrentMenuBtn = button("CloseCurrentMenu", go, "closeCurrentMenu", w - 100f, h - 30f, false);
		text("DayNotifier", go, "", w / 2f, h - 100f).color = new Color(1f, 1f, 1f, 0f);
		ui.clock = text("Clock", go, "", w - 150f, h - 30f);
		ui.mainMenu = buildMainMenu(obj("MainMenu", go, 0f, 0f, false));
	}

	/// <summary>
	/// The main menu (also the in-game pause menu): Menu0's buttons, the options with their video,
	/// audio and controls panels, the profile screens and the dialog boxes, laid out around the
	/// screen centre so Button's raycasts can reach them.
	/// </summary>
	static MainMenu buildMainMenu(GameObject go)
	{
		go.transform.localPosition = new Vector3(0f, 10f, 0f);
		MainMenu menu = go.AddComponent<MainMenu>();
		float x = w / 2f, z = h / 2f;
		menu.CurrentVersion = text("CurrentVersion", go, "", 100f, 30f);
		menu.AvailableVersion = text("AvailableVersion", go, "", 100f, 60f);

		GameObject menu0 = menu.Menu0 = obj("Menu0", go);
		menu.playBtn = button("Play", menu0, "newGameBtn", x, z + 120f);
		menu.ResumeBtn = button("Resume", menu0, "resumeGame", x, z + 120f).AddComponent<tk2dSprite>();
		menu.mainMenuBtn = button("MainMenu", menu0, "mainMenuBtn", x, z + 80f);
		button("Options", menu0, "options", x, z + 40f);
		menu.quitBtn = button("Quit", menu0, "tryToQuit", x, z);
		menu.quitBtn.AddComponent<PositionMe>().screenAnchor = ScreenAnchor.MiddleCenter;

		GameObject options = menu.OptionsMenu = obj("OptionsMenu", go, 0f, 0f, false);
		GameObject videoTab = button("Video", options, "videoOptions", x - 300f, z + 120f);
		GameObject audioTab = button("Audio", options, "audioOptions", x - 300f, z + 80f);
		GameObject controlsTab = button("Controls", options, "controlsOptions", x - 300f, z + 40f);
		button("Back", options, "returnToMenuFromOptions", x - 300f, z);
		menu.ApplyOptionsBtn = button("Apply", options, "applyOptionsBtn", x - 300f, z - 40f);
		menu.RevertOptionsBtn = button("Revert", options, "revertOptionsSettings", x - 300f, z - 80f);

		GameObject video = obj("VideoMenu", options, 0f, 0f, false);
		VideoMenu videoMenu = menu.VideoMenu = video.AddComponent<VideoMenu>();
		videoMenu.Button = videoTab.GetComponent<Button>();
		GameObject postFX = button("PostFXQuality", video, "postFXQualityBtn", x, z + 120f);
		postFX.AddComponent<LocalizedText>();
		videoMenu.PostFXQualityText = postFX.GetComponent<tk2dTextMesh>();
		videoMenu.LanguageText = button("Language", video, "switchLanguage", x, z + 80f).GetComponent<tk2dTextMesh>();
		videoMenu.VsyncText = button("Vsync", video, "switchVsync", x, z + 40f).GetComponent<tk2dTextMesh>();
		videoMenu.FullscreenText = button("Fullscreen", video, "switchFullscreen", x, z).GetComponent<tk2dTextMesh>();
		videoMenu.currentResolutionText = button("Resolution", video, "setResolution", x, z - 40f);
		videoMenu.resolutionsMenu = obj("Resolutions", video, x + 250f, z);

		GameObject audio = obj("AudioMenu", options, 0f, 0f, false);
		AudioMenu audioMenu = menu.AudioMenu = audio.AddComponent<AudioMenu>();
		audioMenu.musicSlider = slider("Music", audio, z + 80f);
		audioMenu.soundSlider = slider("Sound", audio, z + 40f);
		audioMenu.musicSlider.transform.localPosition += new Vector3(x, 0f, 0f);
		audioMenu.soundSlider.transform.localPosition += new Vector3(x, 0f, 0f);

		GameObject controls = obj("ControlsMenu", options, 0f, 0f, false);
		ControlsMenu controlsMenu = menu.ControlsMenu = controls.AddComponent<ControlsMenu>();
		controlsMenu.Button = controlsTab.GetComponent<Button>();
		controlsMenu.inputs = obj("Inputs", controls, x, z + 200f);
		GameObject bar = obj("Slider", controls, x + 300f, z);
		bar.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 460f);
		controlsMenu.controlsSlider = bar.AddComponent<ControlsSlider>();
		controlsMenu.controlsSlider.button = obj("Button", bar).transform;
		controlsMenu.controlsSlider.inputs = controlsMenu.inputs.transform;
		controlsMenu.relativeControlsBtn = button("RelativeControls", controls, "switchRelativeControls", x, z - 260f).GetComponent<tk2dTextMesh>();
		button("RevertControls", controls, "revertControls", x, z - 300f);

		menu.profilesMenu = obj("ProfilesMenu", go, x, z, false);
		button("Back", menu.profilesMenu, "gameProfilesBack", 0f, -300f);

		GameObject profile = menu.gameProfileAdvanced = obj("GameProfileAdvanced", go, x, z, false);
		text("Day", profile, "", 0f, 160f);
		button("PermadeathBtn", profile, "switchPermadeath", 0f, 120f);
		button("SkipPrologueBtn", profile, "switchSkipPrologue", 0f, 80f);
		text("SkipPrologueText", profile, "SkipPrologue", -200f, 80f);
		button("Play", profile, "playProfile", 0f, 40f);
		button("DeleteBtn", profile, "gameProfileAdvancedDelete", 0f, 0f);
		button("Back", profile, "gameProfileAdvancedBack", 0f, -40f);

		menu.confirmBox = box("ConfirmBox", go, "confirmBoxYes", "confirmBoxNo");
		text("Title2", menu.confirmBox, "", 0f, 60f, false);
		menu.applySettingsBox = box("ApplySettingsBox", go, "applySettingsBoxApply", "applySettingsBoxDiscard");
		menu.restartBox = box("RestartBox", go, "restartBoxYes", "restartBoxNo");
		menu.newGameBox = box("NewGameBox", go, "newGame", "hideNewGameBox");
		menu.earlyAccessBox = box("EarlyAccessBox", go, "hideEarlyAccessBox", null);
		menu.newVerBox = box("NewVersionBox", go, "readNewVersionChanges", null);
		menu.gammaBox = box("GammaBox", go, "hideGammaBox", null);
		menu.gammaSlider = slider("Gamma", menu.gammaBox, 40f, "Gamma");
		return menu;
	}

	/// <summary>A hidden dialog box: a localized title and a yes (and maybe a no) button.</summary>
	static GameObject box(string name, GameObject parent, string yes, string no)
	{
		GameObject go = obj(name, parent, w / 2f, h / 2f, false);
		text("Title", go, "", 0f, 100f).gameObject.AddComponent<LocalizedText>();
		button("Yes", go, yes, -100f, 0f);
		if (no != null)
			button("No", go, no, 100f, 0f);
		return go;
	}
}
