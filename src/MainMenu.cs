/*
 * Runs the main and pause menu UI. It switches between the top-level menu (Menu0), the options
 * panel with its video, audio and controls tabs, the profile list with its detail view, and a set
 * of dialog boxes. It compares the options tabs against values stored in PlayerPrefs to decide
 * whether the apply and revert buttons show. When it loads save profiles, it deletes any save
 * whose version fails the compatibility check. The applySettingsBoxDestination field is state
 * shared across methods: some display methods and Start write it, and gotoDestination, the hide
 * methods and confirmBoxYes read it to choose where control goes next.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable record of one save slot; id is 1-based, since displayProfile reads Core.profiles[id
/// - 1]. The parameterless constructor leaves both version fields at zero.
/// </summary>
[Serializable]
public class GameProfile {
    public int id;
    public bool hardcoreMode = false;
    public bool Active = false;
    public int day = 0;
    public int majorVersion;
    public int minorVersion;
    public GameProfile() {}
    /// <summary>
    /// Stamps the slot with the running Core version, so every slot created here carries the
    /// version that made it.
    /// </summary>
    public GameProfile (int _id, bool _hardcoreMode, bool _Active, int _day) {
        id = _id;
        hardcoreMode = _hardcoreMode;
        Active = _Active;
        day = _day;
        majorVersion = Core.majorVersion;
        minorVersion = Core.minorVersion;
    }
}

public class MainMenu : MonoBehaviour
{
    public bool firstStart = false;
    /// <summary>
    /// Starts at menu; written by returnToMenuFromOptions, displayGammaBox and Start, and read
    /// whenever a box closes to choose the next screen.
    /// </summary>
    public ApplySettingsBoxDestination applySettingsBoxDestination = ApplySettingsBoxDestination.menu;
    /// <summary>
    /// Values 0 to 3 each have a branch in gotoDestination; mainMenu and quiGame have none there
    /// and are handled only by confirmBoxYes, hideGammaBox and hideApplySettingsBox.
    /// </summary>
    public enum ApplySettingsBoxDestination {
        menu = 0,
        video = 1,
        audio = 2,
        controls = 3,
        mainMenu = 10,
        quiGame = 20,
    }

    /// <summary>
    /// Version snapshot plus the profile list, as returned by Core.saveManager.loadGameProfiles;
    /// the constructor ignores its MainMenu argument and reads everything from Core.
    /// </summary>
    public class SaveState {
        public SaveState() {}
        public SaveState(MainMenu mainMenu) {
            majorVersion = Core.majorVersion;
            minorVersion = Core.minorVersion;
            RCVersion = Core.RCVersion;
            profiles = Core.profiles;
        }
        public int majorVersion;
        public int minorVersion;
        public int RCVersion;
        /// <summary>
        /// The version is compared as a whole against its compatibility floor, major number first.
        /// With a floor of 1.3, a save at 2.0 passes but a save at 1.2 fails.
        /// </summary>
        public bool isCompatible {
            get {
                if (majorVersion < Core.majorVersionCompatibility) {
                    return false;
                }
                if (majorVersion == Core.majorVersionCompatibility && minorVersion < Core.minorVersionCompatibility) {
                    return false;
                }
                // Beyond the floor, a release build (Core.RCVersion 0) refuses any save made by a
                // release candidate; for example, a save at RC 3 fails even when its major and
                // minor numbers are well above the floor.
                if ((majorVersion == Core.majorVersionCompatibility && minorVersion == Core.minorVersionCompatibility && RCVersion < Core.RCVersionCompatibility) || (Core.RCVersion==0 && RCVersion!=0)) {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Checks the major number only: with a floor of 1.3, a save at 1.0 passes here yet fails
        /// isCompatible.
        /// </summary>
        public bool isMajorVersionCompatible {
            get {
                if (majorVersion < Core.majorVersionCompatibility) {
                    return false;
                }
                return true;
            }
        }
        public List<GameProfile> profiles = new List<GameProfile>();
    }

    public GameObject Menu0;
    public GameObject OptionsMenu;
    public VideoMenu VideoMenu;
    public AudioMenu AudioMenu;
    public ControlsMenu ControlsMenu;
    public GameObject ApplyOptionsBtn;
    public GameObject RevertOptionsBtn;
    public GameObject applySettingsBox;
    public GameObject confirmBox;
    public GameObject newGameBox;
    public GameObject earlyAccessBox;
    public GameObject gammaBox;
    public OptionsSlider gammaSlider;
    public GameObject profilesMenu;
	public GameObject gameProfileAdvanced;
    public AudioObject menuMusic;

    public tk2dTextMesh AvailableVersion;
    public tk2dTextMesh CurrentVersion;

    public GameObject restartBox;
    public GameObject newVerBox;

    public tk2dSprite ResumeBtn;
    public GameObject blackScreen;
    public GameObject mainMenuBtn;
    public GameObject playBtn;
    public GameObject quitBtn;

    /// <summary>
    /// Every submenu and box starts hidden. The handler is hooked to screen size changes so that a
    /// resize made outside the video tab still updates the apply and revert buttons.
    /// </summary>
    void Awake () {
        OptionsMenu.SetActive(false);
		AudioMenu.gameObject.SetActive(false);
		ControlsMenu.gameObject.SetActive(false);
		VideoMenu.gameObject.SetActive(false);
		applySettingsBox.SetActive(false);
		restartBox.SetActive(false);
        newGameBox.SetActive(false);
        earlyAccessBox.SetActive(false);

        checkForChangedSettings();

        Core.Controller.onScreenSizeChanged += checkForChangedSettings;
    }

    /// <summary>
    /// Gives the scene camera back and keeps the music position in timePausedMusic, so OnEnable can
    /// resume the track from the same point.
    /// </summary>
    void OnDisable () {
        if (Core.CamMain != null)
            Core.CamMain.gameObject.SetActive(true);
        if (menuMusic != null) {
            timePausedMusic = menuMusic.audioTime;
            menuMusic.Stop();
        }
        occluding = false;
    }

    /// <summary>
    /// Hides the scene camera while the menu shows and restarts the menu track at the stored
    /// position with a five-second fade-in.
    /// </summary>
    void OnEnable () {
        if (Core.CamMain != null)
            Core.CamMain.gameObject.SetActive(false);
        if (AudioController.Instance != null) {
            menuMusic = AudioController.Play("DW1", 1, 0, timePausedMusic);
        }
        if (menuMusic != null)
            menuMusic.FadeIn(5f);


        // Default quit offset for the layout with only the play button above it; the in-game
        // layout moves it down to -120.
        quitBtn.GetComponent<PositionMe>().offset = new Vector2(0,-60f);

        // In game (a world generator exists, or a scene that is neither random nor the main menu),
        // resume and main-menu replace play, and quit moves lower to make room.
        if (Core.WorldGenerator != null || (!Core.randomGeneration && !Core.mainMenu)) {
            playBtn.gameObject.SetActive(false);
            ResumeBtn.gameObject.SetActive(true);
            mainMenuBtn.gameObject.SetActive(true);
            quitBtn.GetComponent<PositionMe>().offset = new Vector2(0,-120f);
        }
        // Runs after the branch above, so with no world generator the play button comes back even
        // in a non-random scene, while the -120 quit offset set there is kept.
        if (Core.WorldGenerator == null) {
            playBtn.gameObject.SetActive(true);
            ResumeBtn.gameObject.SetActive(false);
            mainMenuBtn.gameObject.SetActive(false);
        }
        // The offset only takes effect once PositionMe.init runs, so this must follow both
        // branches.
        quitBtn.GetComponent<PositionMe>().init();

        Core.Controller.unloadTextures();
    }

    /// <summary>
    /// The RC suffix appears only for a positive RCVersion; version 1.3 RC 2 reads as the alpha
    /// label followed by "1.3 RC 2".
    /// </summary>
    void Start() {
        if (Core.RCVersion <= 0) {
            CurrentVersion.text = Language.Get("alpha", "UI") + " " + Core.majorVersion + "." + Core.minorVersion;
        } else {
            CurrentVersion.text = Language.Get("alpha", "UI") + " " + Core.majorVersion + "." + Core.minorVersion + " RC " + Core.RCVersion;
        }

        // Seeds the tabs from PlayerPrefs so that isSettingsChanged finds no difference until the
        // player moves a control.
        VideoMenu.postFXQuality = (VideoMenu.PostFXQuality) PlayerPrefs.GetInt("PostFXQuality");
        AudioMenu.musicSlider.Magnitude = PlayerPrefs.GetFloat("MusicVolume");
        AudioMenu.soundSlider.Magnitude = PlayerPrefs.GetFloat("SoundVolume");

        // displayGammaBox sets the destination to video, so the mainMenu assignment must come
        // after it; that way, closing the first-start gamma box returns to Menu0 instead of the
        // options panel.
        if (firstStart && !Core.Controller.endAfterTutorial) {
            gammaSlider.Magnitude = PlayerPrefs.GetFloat("Gamma");
            displayGammaBox();
            applySettingsBoxDestination = ApplySettingsBoxDestination.mainMenu;
        }
        if (Core.Controller.endAfterTutorial) {
            Destroy(CurrentVersion.gameObject);
            Destroy(AvailableVersion.gameObject);
        }
        gammaSlider.Magnitude = PlayerPrefs.GetFloat("Gamma");

    }

    public void open() {
        this.gameObject.SetActive(true);
    }

    public void close() {
        this.gameObject.SetActive(false);
        Core.Controller.unloadTextures();
    }

    public bool restartNeeded = false;
    public tk2dSprite upperLight;

    RaycastHit hit;
    public bool occluding = false;

    public float parallaxOffset = 1f;
    /// <summary>
    /// The ray from the UI camera reaches 2000 units. On a miss, occluding keeps its previous value
    /// rather than resetting.
    /// </summary>
    void Update() {
        if (Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay (Input.mousePosition), out hit, 2000f)) {
            if (hit.collider.GetComponent<Occluder>()) {
                occluding = true;
            }
            else {
                occluding = false;
            }
        }

        // Any wheel movement goes to ControlsMenu, whichever tab is open.
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0) {
            ControlsMenu.scroll(scroll);
        }
        if (upperLight != null) {
            // Alpha follows the pointer height: y 540 on a 1080-pixel screen gives 0.5, and the
            // bottom edge gives 0.
            upperLight.color = new Color(1,1,1,Input.mousePosition.y / Screen.height);
        }
    }


    /// <summary>
    /// Called from Awake and on every screen size change; shows apply and revert together or hides
    /// them together.
    /// </summary>
    public void checkForChangedSettings () {

        if (isSettingsChanged()) {
            ApplyOptionsBtn.SetActive(true);
            RevertOptionsBtn.SetActive(true);
        }
        else {
            ApplyOptionsBtn.SetActive(false);
            RevertOptionsBtn.SetActive(false);
        }
    }

    /// <summary>
    /// Only the tab that is currently active is compared, and the controls tab never reports a
    /// change. As a side effect, restartNeeded is overwritten on every call that gets past the null
    /// check.
    /// </summary>
    public bool isSettingsChanged () {
        bool changed = false;
        bool restartChanged = false;
        // Returns early before restartNeeded is touched, so the flag keeps its last value.
        if (VideoMenu == null) {
            return false;
        }

        if (VideoMenu.gameObject.activeInHierarchy) {
            // A change of width or height counts.
            if (Screen.width != PlayerPrefs.GetInt("ScreenWidth")
                || Screen.height != PlayerPrefs.GetInt("ScreenHeight")) {
                Debug.Log ("screenChanged");
                changed = true;
            }
            if (VideoMenu.postFXQuality.GetHashCode() != PlayerPrefs.GetInt("PostFXQuality")) {
                changed = true;
            }
            // A language change is the only difference that requires a restart.
            if (VideoMenu.destLanguageCode != PlayerPrefs.GetString("LanguageCode")) {
                restartChanged = true;
                changed = true;
            }
            if (VideoMenu.destVsync != PlayerPrefs.GetInt("Vsync")) {
                changed = true;
            }
        }
        else if (AudioMenu.gameObject.activeInHierarchy) {
            // Exact float comparison against the stored volumes, so any slider movement that ends
            // on a different value counts.
            if (AudioMenu.musicSlider.Magnitude != PlayerPrefs.GetFloat("MusicVolume")) {
                changed = true;
            }
            if (AudioMenu.soundSlider.Magnitude != PlayerPrefs.GetFloat("SoundVolume")) {
                changed = true;
            }
        }
        else if (ControlsMenu.gameObject.activeInHierarchy) {

        }
        restartNeeded = restartChanged;
        return changed;
    }

    /// <summary>
    /// Reopens whichever tab was last active; only when none is active does it fall back to video
    /// and mark its button as selected.
    /// </summary>
    public void goToOptionsMenu () {
        Menu0.SetActive(false);
        OptionsMenu.SetActive(true);
        if (!VideoMenu.gameObject.activeInHierarchy && !AudioMenu.gameObject.activeInHierarchy && !ControlsMenu.gameObject.activeInHierarchy) {
            VideoMenu.gameObject.SetActive(true);
            VideoMenu.Button.rollover();
            VideoMenu.Button.selected = true;
        }
    }

    public void goToMenu0 () {
        Menu0.SetActive(true);
        OptionsMenu.SetActive(false);
    }

    /// <summary>
    /// Depends on isSettingsChanged having just refreshed restartNeeded. The restart box takes
    /// priority over the apply box, and the destination is set to menu so that closing the apply
    /// box returns to Menu0.
    /// </summary>
    public void returnToMenuFromOptions () {
        if (isSettingsChanged()) {
            if (restartNeeded) {
                displayRestartBox();
            }
            else {
                displayApplySettingsBox();
                Core.UI.mainMenu.applySettingsBoxDestination = ApplySettingsBoxDestination.menu;
            }
        }
        else {
            goToMenu0();
            applySettingsBox.SetActive(false);
        }
    }

    /// <summary>
    /// The three tab switches go through Core.UI.mainMenu rather than this instance, each leaving
    /// exactly one tab active.
    /// </summary>
    public void showVideoOptions () {
        Core.UI.mainMenu.VideoMenu.gameObject.SetActive (true);
        Core.UI.mainMenu.AudioMenu.gameObject.SetActive (false);
        Core.UI.mainMenu.ControlsMenu.gameObject.SetActive (false);
    }

    public void showAudioOptions () {
        Core.UI.mainMenu.VideoMenu.gameObject.SetActive (false);
        Core.UI.mainMenu.AudioMenu.gameObject.SetActive (true);
        Core.UI.mainMenu.ControlsMenu.gameObject.SetActive (false);
    }

    public void showControlsOptions () {
        Core.UI.mainMenu.VideoMenu.gameObject.SetActive (false);
        Core.UI.mainMenu.AudioMenu.gameObject.SetActive (false);
        Core.UI.mainMenu.ControlsMenu.gameObject.SetActive (true);
    }
    /// <summary>
    /// The popup is shown when a save exists whose major version is below the floor. When no save
    /// exists at all it stays hidden, unless force is set.
    /// </summary>
    public void displayNewVersionPopup(bool force = false) {
        bool showPopup = false;
        if (force) {
            showPopup = true;
        }
        else {
            // A null result means no save exists, which leaves the popup hidden.
            SaveState save = Core.saveManager.loadGameProfiles();
            if (save != null && !save.isMajorVersionCompatible) {
                showPopup = true;
            }
        }
        // Menu0 stays visible when no newVerBox is assigned, even if the popup was requested.
        if (showPopup && newVerBox != null) {
            newVerBox.gameObject.SetActive(true);
            Menu0.SetActive(false);
        }
    }
    public float timePausedMusic = 0f;


	/// <summary>
	/// Rebuilds the profile list from scratch each time it opens: Core.profiles is emptied,
	/// refilled from the save or from defaults, and then the old buttons are replaced.
	/// </summary>
	public void displayProfilesMenu() {
		Menu0.SetActive(false);
		profilesMenu.SetActive(true);
		gameProfileAdvanced.SetActive(false);

        Core.profiles.Clear();

        SaveState save = Core.saveManager.loadGameProfiles();
        // An incompatible save is deleted and then treated as if no save existed. Only when the
        // running version is 4.0 are input bindings reset as well.
        if (save != null && !save.isCompatible) {
            Core.saveManager.deleteSaves();
            save = null;
            if (Core.majorVersion == 4 && Core.minorVersion == 0) {
                cInput.ResetInputs();
            }
        }
		// A save with an empty profile list also falls through to the defaults: five inactive
		// slots with ids 1 to 5, no permadeath, day 0.
		if (save != null && save.profiles.Count > 0) {
            Core.profiles = save.profiles;
		}
		else {
			for (int i = 0; i < 5; i++) {
				GameProfile profile = new GameProfile(i + 1, false, false, 0); // id, hardcoreMode, active and day
                Core.profiles.Add(profile);
			}
		}

		// Unity's Destroy takes effect at the end of the frame, so childCount stays stable while
		// this loop runs and the Back button is the only child kept.
		for (int i = 0; i < profilesMenu.transform.childCount; i++) {
			if (profilesMenu.transform.GetChild(i).name != "Back") {
				Destroy(profilesMenu.transform.GetChild(i).gameObject);
			}
		}

		tk2dTextMesh title = Core.AddPrefab("UI/MainMenu/profiles", new Vector3(0,0,230), Quaternion.Euler(90,0,0), profilesMenu, false).GetComponent<tk2dTextMesh>();
		title.text = "Profiles";

		for (int i = 0; i < Core.profiles.Count; i++) {
			// Buttons step down 50 units from z 150, so slot 1 sits at 150 and slot 5 at -50,
			// below the title at 230.
			GameProfileBtn gameProfileBtn = Core.AddPrefab("UI/MainMenu/GameProfile", new Vector3(0,0,-i * 50 + 150), Quaternion.Euler(90,0,0), profilesMenu, false).GetComponent<GameProfileBtn>();
			gameProfileBtn.profile = Core.profiles[i];

		}
	}
    public bool creatingProfile = false;

	/// <summary>
	/// The id is 1-based: id 3 selects Core.profiles[2]. That profile becomes Core.currentProfile
	/// before the view is filled in.
	/// </summary>
	public void displayProfile (int id) {
		profilesMenu.SetActive(false);
		gameProfileAdvanced.SetActive(true);

        Core.currentProfile = Core.profiles[id - 1];

        // An existing profile shows its day and its permadeath choice locked, with no prologue
        // option and with delete offered.
        if (Core.currentProfile.Active) {
            creatingProfile = false;

            gameProfileAdvanced.transform.Find("Day").gameObject.SetActive(true);
            gameProfileAdvanced.transform.Find("Day").GetComponent<tk2dTextMesh>().text = Language.Get("Day", "UI") + " " + Core.currentProfile.day;

            gameProfileAdvanced.transform.Find("PermadeathBtn").GetComponent<Button>().disabled = true;
            if (Core.currentProfile.hardcoreMode) {
                gameProfileAdvanced.transform.Find("PermadeathBtn").GetComponent<tk2dTextMesh>().text = Language.Get ("On", "UI");
            }
            else {
                gameProfileAdvanced.transform.Find("PermadeathBtn").GetComponent<tk2dTextMesh>().text = Language.Get ("Off", "UI");
            }

            gameProfileAdvanced.transform.Find("SkipPrologueBtn").gameObject.SetActive(false);
            gameProfileAdvanced.transform.Find("SkipPrologueText").gameObject.SetActive(false);

            gameProfileAdvanced.transform.Find("DeleteBtn").gameObject.SetActive(true);
        }
        else {
            // Picking an empty slot first deletes whatever save the current profile has, then
            // resets day and permadeath. Core.skipTutorial is cleared so that it matches the "No"
            // label shown.
            Core.saveManager.deleteCurrentProfile();
            creatingProfile = true;

            Core.currentProfile.day = 0;
            Core.currentProfile.hardcoreMode = false;

            gameProfileAdvanced.transform.Find("Day").gameObject.SetActive(false);
            gameProfileAdvanced.transform.Find("PermadeathBtn").GetComponent<Button>().disabled = false;
            gameProfileAdvanced.transform.Find("PermadeathBtn").GetComponent<tk2dTextMesh>().text = Language.Get ("Off", "UI");
            gameProfileAdvanced.transform.Find("DeleteBtn").gameObject.SetActive(false);

            gameProfileAdvanced.transform.Find("SkipPrologueBtn").gameObject.SetActive(true);
            gameProfileAdvanced.transform.Find("SkipPrologueBtn").GetComponent<tk2dTextMesh>().text = Language.Get ("No", "UI");
            Core.skipTutorial = false;
            gameProfileAdvanced.transform.Find("SkipPrologueText").gameObject.SetActive(true);
        }
	}

    public void displayNewGameBox() {
        newGameBox.gameObject.SetActive(true);
        Menu0.SetActive(false);
    }

    public void hideNewGameBox() {
        newGameBox.gameObject.SetActive(false);
        Menu0.SetActive(true);
    }

    /// <summary>
    /// Only mainMenu and quiGame act here; any other destination leaves the box open. For mainMenu,
    /// timeScale goes back to 1 so the reloaded scene does not start paused.
    /// </summary>
    public void confirmBoxYes() {
        if (confirmBox.transform.Find("Title2") != null) {
            confirmBox.transform.Find("Title2").gameObject.SetActive(false);
        }

        if (applySettingsBoxDestination == ApplySettingsBoxDestination.mainMenu) {
            Application.LoadLevel("Darkwood");
            Time.timeScale = 1;
            Core.dontPlayIntroLogos = true;
            Core.coreStarted = false;
            Core.mainMenu = true;
        }
        if (applySettingsBoxDestination == ApplySettingsBoxDestination.quiGame) {
            Core.quitGame();
        }
    }

    public void confirmBoxNo() {
        confirmBox.SetActive(false);
        if (confirmBox.transform.Find("Title2") != null) {
            confirmBox.transform.Find("Title2").gameObject.SetActive(false);
        }
        Menu0.SetActive(true);
    }

    /// <summary>
    /// If a save exists, the title shows the time since the last save; otherwise it shows the
    /// prologue message.
    /// </summary>
    public void displayQuitBox () {
        confirmBox.gameObject.SetActive(true);
        confirmBox.transform.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get ("QuitBox_title", "UI");

        if (Core.saveManager.haveSaved) {
            TimeSpan t = DateTime.Now - Core.saveManager.lastTimeSaved;
            string sec = string.Empty;
            // A part that is zero is left out, unless nothing else is left: then "0 seconds".
            if (t.Seconds != 0 || t.TotalSeconds < 1) {
                if (t.Seconds == 1) {
                    sec = t.Seconds + " " + Language.Get ("second", "UI");
                }
                else {
                    sec = t.Seconds + " " + Language.Get ("seconds", "UI");
                }
            }
            string min = string.Empty;
            if (t.Minutes != 0) {
                if (t.Minutes == 1) {
                    min = t.Minutes + " " + Language.Get ("minute", "UI") + " ";
                }
                else {
                    min = t.Minutes + " " + Language.Get ("minutes", "UI") + " ";
                }
            }
            string hrs = string.Empty;
            if (t.Hours != 0) {
                if (t.Hours == 1) {
                    hrs = t.Hours + " " + Language.Get ("hour", "UI") + " ";
                }
                else {
                    hrs = t.Hours + " " + Language.Get ("hours", "UI") + " ";
                }
            }
            // Every part except seconds ends in a space, which TrimEnd removes when seconds are
            // empty: 1 day, 0 hours, 5 minutes, 0 seconds reads as the day and minute parts
            // joined, then a period.
            string days = string.Empty;
            if (t.Days != 0) {
                if (t.Days == 1) {
                    days = t.Days + " " + Language.Get ("day", "UI") + " ";
                }
                else {
                    days = t.Days + " " + Language.Get ("days", "UI") + " ";
                }
            }

            confirmBox.transform.Find("Title2").gameObject.SetActive(true);
            confirmBox.transform.Find("Title2").GetComponent<tk2dTextMesh>().text = Language.Get ("loseProgressSinceLastSave", "UI");
            confirmBox.transform.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get ("timeSinceLastSave", "UI") + ": " + (days + hrs + min + sec).TrimEnd() + ".";
        }
        else {
            confirmBox.transform.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get ("noSaveDuringPrologue", "UI");
        }
        Menu0.SetActive(false);
    }

    /// <summary>
    /// Unlike displayQuitBox, which fills its text through Language.Get, this writes
    /// ApplySettingsBox_title into the mesh and then calls LocalizedText.refresh.
    /// </summary>
    public void displayApplySettingsBox () {
        applySettingsBox.gameObject.SetActive(true);
        applySettingsBox.transform.Find("Title").GetComponent<tk2dTextMesh>().text = "ApplySettingsBox_title";
        applySettingsBox.transform.Find("Title").GetComponent<LocalizedText>().refresh();
        Menu0.SetActive(false);
    }

    public void displayGotoMenuFromGameBox () {
        confirmBox.gameObject.SetActive(true);
        confirmBox.transform.Find("Title").GetComponent<tk2dTextMesh>().text = "GotoMainMenuFromGame_title";
        confirmBox.transform.Find("Title").GetComponent<LocalizedText>().refresh();
        Menu0.SetActive(false);
    }

    /// <summary>
    /// Routes first and then reopens OptionsMenu for every destination except menu, including
    /// mainMenu and quiGame, before quitting when the destination is quiGame.
    /// </summary>
    public void hideApplySettingsBox () {
        applySettingsBox.gameObject.SetActive(false);
        gotoDestination();
        if (Core.UI.mainMenu.applySettingsBoxDestination != ApplySettingsBoxDestination.menu) {
            this.OptionsMenu.gameObject.SetActive(true);
        }
        if (Core.UI.mainMenu.applySettingsBoxDestination == ApplySettingsBoxDestination.quiGame) {
            Core.quitGame();
        }
    }

    public void displayRestartBox () {
        OptionsMenu.gameObject.SetActive(false);
        restartBox.SetActive(true);
    }

    public void displayEarlyAccessBox() {
        earlyAccessBox.gameObject.SetActive(true);
        Menu0.SetActive(false);
    }

    public void hideEarlyAccessBox() {
        earlyAccessBox.gameObject.SetActive(false);
        Menu0.SetActive(true);
    }

    /// <summary>
    /// Same routing as hideApplySettingsBox, without the quit step.
    /// </summary>
    public void hideRestartBox () {
        restartBox.SetActive(false);
        gotoDestination();
        if (Core.UI.mainMenu.applySettingsBoxDestination != ApplySettingsBoxDestination.menu) {
            OptionsMenu.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides both menus behind the gamma box and sets the destination to video, so closing it lands
    /// on the options panel unless Start overwrites the destination.
    /// </summary>
    public void displayGammaBox () {
        OptionsMenu.SetActive(false);
        gammaBox.SetActive(true);
        Menu0.SetActive(false);
        Core.UI.mainMenu.applySettingsBoxDestination = ApplySettingsBoxDestination.video;
    }

    /// <summary>
    /// For a video destination, options reopens; for mainMenu, Menu0 shows and options stays
    /// closed. Any other value only hides the box.
    /// </summary>
    public void hideGammaBox () {
        if (Core.UI.mainMenu.applySettingsBoxDestination == ApplySettingsBoxDestination.video) {
            OptionsMenu.SetActive(true);
        }
        if (applySettingsBoxDestination == ApplySettingsBoxDestination.mainMenu) {
            Menu0.SetActive(true);
            OptionsMenu.SetActive(false);
        }
        gammaBox.SetActive(false);
    }

    public void hideProfilesMenu () {
        Menu0.SetActive(true);
        profilesMenu.SetActive(false);
    }

	public void hideAdvancedProfile()
	{
		profilesMenu.SetActive(true);
		gameProfileAdvanced.SetActive(false);
	}

    public void hideNewVerBox () {
        newVerBox.SetActive(false);
        Menu0.SetActive(true);
    }

    /// <summary>
    /// Does nothing for mainMenu or quiGame, which the callers handle themselves.
    /// </summary>
    public void gotoDestination () {
        if (applySettingsBoxDestination == ApplySettingsBoxDestination.video) {
            showVideoOptions();
        }
        else if (applySettingsBoxDestination == ApplySettingsBoxDestination.audio) {
            showAudioOptions();
        }
        else if (applySettingsBoxDestination == ApplySettingsBoxDestination.controls) {
            showControlsOptions();
        }
        else if (applySettingsBoxDestination == ApplySettingsBoxDestination.menu) {
            goToMenu0();
        }
    }

    public int currentProfileID;
}
