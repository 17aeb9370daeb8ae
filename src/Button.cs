/*
 * Drives clickable UI entries. Each frame the button casts a ray from the mouse through the UI
 * camera against its own collider, changes its colour or localized sprite on rollover and rollout,
 * and on a left click uses SendMessage to call the handler named in function. The handlers pass
 * the request on to the main menu, the dialogue window, the skills and leveling menus, or write
 * settings to PlayerPrefs. Option screens share a pattern: pending values are held on the video
 * and audio menus, checkForChangedSettings is called after each edit, and applyOptionsSettings
 * commits them or routes through the restart box.
 */
using UnityEngine;

public class Button : MonoBehaviour {
	tk2dTextMesh textMesh;
	tk2dBaseSprite sprite;
	public string function;
	Color baseColor;
	public bool occludable;
	public bool localized = false;
	public bool noRollover = false;
	
	/// <summary>
	/// While selected is set, rollout returns early, so the button keeps its rollover look.
	/// rolledOver and rolledOut make repeated calls do nothing.
	/// </summary>
	public bool selected = false;
	public bool rolledOver = false;
	public bool rolledOut = false;
	public bool disabled = false;
	
	/// <summary>
	/// Set on resolution list entries and read by setResolution.
	/// </summary>
	[HideInInspector]
	public Resolution resolution;
	
	public Color rolloverColor = new Color(1,1,1,1);
	
	void Awake(){
		if (GetComponent<LocalizedText>()){
			localized = true;
		}

		textMesh = GetComponent<tk2dTextMesh>();
		sprite = GetComponent<tk2dBaseSprite>();
	}
	
	void Start () {
		if (textMesh != null){
			baseColor = textMesh.color;
		}	
		
		// When both a text mesh and a sprite exist, the sprite's colour wins as baseColor.
		if (sprite != null){
			baseColor = sprite.color;
		}
	}
	
	void Update () {
		if (GetComponent<Collider>() != null){	
			Ray ray = Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);	
			RaycastHit hit;
			
			// Rays are tested up to 2000 units. A miss calls rollout, but the occluded and
			// disabled checks return without rolling out.
			if (GetComponent<Collider>().Raycast(ray, out hit, 2000)){
				if (occludable && Core.UI.mainMenu.occluding == true){
					return;
				}
				
				if (disabled){
					return;
				}
				// Rollover and clicks only act while one of these is true: the main menu is up
				// outside key scanning, the leveling or skills menu is open, the dialogue window
				// is open, a note is shown, an interactive item is current, or the close-menu
				// button is active.
				if ((Core.mainMenu && !cInput.scanning) || (Core.Player != null && Core.Player.inLevelingMenu) || (Core.SkillsMenu != null && Core.SkillsMenu.opened) || Core.UI.dialogueWindow.opened || Core.UI.journal.note.gameObject.activeInHierarchy || Core.UI.currentInteractiveItem != null || Core.UI.closeCurrentMenuBtn.activeInHierarchy){
					if (!noRollover){
						rollover ();
					}
				
					if (Input.GetMouseButtonDown (0)){	
						DialogueButton dialogueButton = GetComponent<DialogueButton>();
						if (dialogueButton != null){
							dialogueButton.onPress();
						} else{
							// The first button that acts sets didInstantAction; while it stays
							// set, clicks outside the main menu are ignored.
							if (!Core.InputScript.didInstantAction || Core.mainMenu){
								Core.InputScript.didInstantAction = true;
								// function must match one of the parameterless handlers below, or
								// a method of that name on another component of this GameObject.
								SendMessage (function, false);
							}
						}
					}
				}
			} else{
				rollout();
			}
		}
	}
	
	public void rollover (){
		if (rolledOver){
			return;
		}
		
		rolledOver = true;
		rolledOut = false;
		
		if (textMesh != null){
			textMesh.color = rolloverColor;
		}
		
		
		// Swaps the localized sprite by cutting the last four characters of its name, then
		// appending a state digit and the language code. For example, "play0_EN" becomes
		// "play1_EN" on rollover and goes back on rollout.
		if (sprite != null && localized == true){
			sprite.SetSprite (sprite.CurrentSprite.name.Substring(0,sprite.CurrentSprite.name.Length-4)  +"1_" + PlayerPrefs.GetString("LanguageCode"));
		}
	}
	
	public void rollout (){
		if (selected || rolledOut){
			return;
		}
		
		rolledOver = false;
		rolledOut = true;
		
		if (textMesh != null){
			textMesh.color = baseColor;
		}
		
		if (sprite != null && localized == true){
			sprite.SetSprite (sprite.CurrentSprite.name.Substring(0,sprite.CurrentSprite.name.Length-4) + "0_" + PlayerPrefs.GetString("LanguageCode"));
		}
	}
	

	
	void interactiveItemClick (){
		Core.UI.currentInteractiveItem.switchMe ();
	}
	
	void restartGame (){
		newGame ();
	}
	
	void closeNote (){
		if (Core.UI.journal.note.activeInHierarchy){
			Core.UI.journal.hideNote ();
			return;
		}
	}
	
	void readNewVersionChanges (){
		// These link handlers open external pages in the default browser.
		Application.OpenURL ("http://steamcommunity.com/app/STEAM_APP_ID/announcements");
	}
	
	void closeCurrentMenu (){
		Core.InputScript.onPressEsc ();
	}
	
	void resumeGame (){
		// With a finished world generator, or in debug mode, this only toggles the pause menu;
		// otherwise it starts loading the game.
		if ((Core.WorldGenerator != null && Core.WorldGenerator.finished) || Core.debugMode){
			Core.showHidePauseMenu ();
		}
		else{
			Core.UI.StartCoroutine (Core.UI.initLoadGame ());
		}
	}
	
	void quitGame (){
		Core.quitGame ();
		return;
	}
	
	void tryToQuit (){
		// When a world generator exists, a quit confirmation box is shown and its destination
		// recorded; otherwise the game quits at once.
		if (Core.WorldGenerator != null){
			Core.UI.mainMenu.displayQuitBox();
			Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.quiGame;
		}else{
			Core.quitGame ();
		}
	}
	
	void newGameBtn (){
		Core.UI.mainMenu.displayProfilesMenu ();
	}
	
	void padlockConfirm (){
		if (Core.Player.itemInteractingWith != null){
			Padlock padlock = Core.Player.itemInteractingWith.GetComponent<Padlock>();
			if (padlock != null){
				padlock.checkCombination ();
			}
		}
	}
	
	void gameProfile (){
		GameProfileBtn btn = GetComponent<GameProfileBtn>();
		// Needs a GameProfileBtn on the same object; its profile id picks the profile to display.
		Core.UI.mainMenu.displayProfile (btn.profile.id);
	}
	void playProfile (){
		// A profile that is being created starts a new game; an existing one is loaded.
		if (Core.UI.mainMenu.creatingProfile){
			newGame ();
		}else{
			Core.UI.StartCoroutine (Core.UI.initLoadGame ());
		}
	}
	
	void gameProfileAdvancedBack (){
		Core.UI.mainMenu.hideAdvancedProfile ();
	}
	
	void gameProfileAdvancedDelete (){
		Core.saveManager.deleteCurrentProfile();
		Core.UI.mainMenu.displayProfilesMenu ();
	}
	
	void gameProfilesBack (){
		Core.UI.mainMenu.hideProfilesMenu ();
	}
	
	void hideNewGameBox (){
		Core.UI.mainMenu.hideNewGameBox ();
	}
	
	void mainMenuBtn (){
		Core.UI.mainMenu.displayGotoMenuFromGameBox ();
		Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.mainMenu;
	}
	
	void newGame (){
		Core.UI.StartCoroutine(Core.UI.initNewGame ());
	}
	
	void closeLevelingScreen (){
		if (Core.forbidInputs){
			return;
		}
		
		Core.UI.LevelingMenu.hide(true);
	}
	
	void closeSkillsScreen (){
		// The error display is refreshed first, and the skills are confirmed only when
		// canConfirmSkills allows.
		Core.SkillsMenu.displayConfirmError ();
		if (Core.SkillsMenu.canConfirmSkills()){
			Core.SkillsMenu.confirmSkills();
		}
	}
	
	void options (){
		Core.UI.mainMenu.goToOptionsMenu ();
	}
	
	void mainMenu (){
		Core.UI.mainMenu.goToMenu0 ();
		Core.UI.mainMenu.applySettingsBox.SetActive(false);
	}
	
	void returnToMenuFromOptions (){
		Core.UI.mainMenu.returnToMenuFromOptions ();
	}
	
	void videoOptions (){
		// With unsaved changes the submenu is not opened. A restart box appears if a change needs
		// a restart; otherwise the apply box appears with this submenu recorded as its
		// destination. audioOptions and controlsOptions follow the same steps.
		if (Core.UI.mainMenu.isSettingsChanged ()){
			if (Core.UI.mainMenu.restartNeeded){
				Core.UI.mainMenu.displayRestartBox ();
			} else
			{
				Core.UI.mainMenu.displayApplySettingsBox ();
				Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.video;
			}
		} else{
			Core.UI.mainMenu.showVideoOptions ();
		}
	}
	
	void audioOptions (){
		if (Core.UI.mainMenu.isSettingsChanged ()){
			if (Core.UI.mainMenu.restartNeeded){
				Core.UI.mainMenu.displayRestartBox ();
			} else
			{
				Core.UI.mainMenu.displayApplySettingsBox ();
				Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.audio;
			}
		} else{
			Core.UI.mainMenu.showAudioOptions ();
		}
	}
	
	void controlsOptions (){
		if (Core.UI.mainMenu.isSettingsChanged ()){
			if (Core.UI.mainMenu.restartNeeded){
				Core.UI.mainMenu.displayRestartBox ();
			} else
			{
				Core.UI.mainMenu.displayApplySettingsBox ();
				Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.controls;
			}
		} else{
			Core.UI.mainMenu.showControlsOptions ();
		}
	}
	
	void switchLanguage (){
		tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
		// Toggles only between English and Polish by comparing the shown text. The code is held as
		// pending until applyOptionsSettings stores it.
		if (textMesh.text == "English"){
			Core.UI.mainMenu.VideoMenu.destLanguageCode = "PL";
			textMesh.text = Language.Get ("PL", "UI");
		}else{
			Core.UI.mainMenu.VideoMenu.destLanguageCode = "EN";
			textMesh.text = Language.Get ("EN", "UI");
		}
		
		Core.UI.mainMenu.checkForChangedSettings ();
	}
	
	void displayGammaBox (){
		Core.UI.mainMenu.displayGammaBox ();
	}
	
	void hideGammaBox (){
		Core.UI.mainMenu.hideGammaBox ();
	}
	
	void displayEarlyAccessBox (){
		Core.UI.mainMenu.displayEarlyAccessBox ();
	}
	
	void hideEarlyAccessBox (){
		Core.UI.mainMenu.hideEarlyAccessBox ();
	}
	
	void openTwitter (){
		Application.OpenURL ("http://twitter.com/SampleGameStudio");
	}
	
	void openFacebook (){
		Application.OpenURL ("http://www.facebook.com/SampleGameStudio");

	}
	
	void openForums (){
		Application.OpenURL ("http://www.forums.samplestudio.example");
	}
	
	void confirmBoxYes (){
		Core.UI.mainMenu.confirmBoxYes ();
	}
	
	void confirmBoxNo (){
		Core.UI.mainMenu.confirmBoxNo ();
	}
	
	void applySettingsBoxApply (){
		// For the main menu and quit destinations, the pending settings are neither applied nor
		// reverted here; the box is only hidden.
		if (Core.UI.mainMenu.applySettingsBoxDestination != MainMenu.ApplySettingsBoxDestination.mainMenu && Core.UI.mainMenu.applySettingsBoxDestination != MainMenu.ApplySettingsBoxDestination.quiGame){
			applyOptionsSettings ();
		}
		
		Core.UI.mainMenu.hideApplySettingsBox ();
	}
	
	void applySettingsBoxDiscard (){
		if (Core.UI.mainMenu.applySettingsBoxDestination != MainMenu.ApplySettingsBoxDestination.mainMenu && Core.UI.mainMenu.applySettingsBoxDestination != MainMenu.ApplySettingsBoxDestination.quiGame){
			revertOptionsSettings ();
		}
		
		Core.UI.mainMenu.hideApplySettingsBox ();
	}
	
	void restartBoxYes (){
		// Forced so that the restart check in applyOptionsSettings is skipped, after which the
		// game quits.
		applyOptionsSettings (true);
		Core.quitGame ();
	}
	
	void restartBoxNo () {
		revertOptionsSettings ();
		Core.UI.mainMenu.hideRestartBox ();
	}
	
	void revertControls (){
		// Resets every cInput binding and also turns relative controls off, both in PlayerPrefs
		// and on the player if one exists.
		cInput.ResetInputs();
		Core.UI.mainMenu.ControlsMenu.refresh();
		PlayerPrefs.SetInt("RelativeControls", 0);
		if (Core.Player != null){
			Core.Player.relativeControls = false;
		}
		Core.UI.mainMenu.ControlsMenu.refreshRelativeControlsText();
	}
	
	void changeKeyPrimary (){
		// The GameObject's name is the action name passed to cInput, and 1 or 2 selects which key
		// slot is changed.
		cInput.ChangeKey(this.gameObject.name, 1);
	}
	
	void changeKeySecondary (){
		cInput.ChangeKey(this.gameObject.name, 2);
		GetComponent<tk2dTextMesh>().text = cInput.GetText(this.gameObject.name, 2);
	}
	
	void setResolution (){
		// One handler serves both the current-resolution label and the list entries. With the list
		// open, it applies and stores this entry's resolution, closes the list and re-enables the
		// label. Otherwise it opens the list and disables the label while the list is shown.
		if (Core.UI.mainMenu.VideoMenu.resolutionsMenu.activeInHierarchy){
			PlayerPrefs.SetInt("ScreenWidth", resolution.width);
			PlayerPrefs.SetInt("ScreenHeight", resolution.height);
			Screen.SetResolution(resolution.width, resolution.height, Core.fullscreen);
			
			Core.refreshCursorLock ();
			Core.UI.mainMenu.VideoMenu.resolutionsMenu.SetActive(false);
			Core.UI.mainMenu.VideoMenu.currentResolutionText.GetComponent<Button>().rollover();
			Core.UI.mainMenu.VideoMenu.currentResolutionText.GetComponent<Button>().disabled = false;
			Core.UI.mainMenu.VideoMenu.currentResolutionText.GetComponent<tk2dTextMesh>().text = resolution.width + "x" + resolution.height;
		} else{
			Core.UI.mainMenu.VideoMenu.resolutionsMenu.SetActive(true);
			Core.UI.mainMenu.VideoMenu.currentResolutionText.GetComponent<Button>().rollout();
			Core.UI.mainMenu.VideoMenu.currentResolutionText.GetComponent<Button>().disabled = true;
		}
		
		Core.UI.mainMenu.checkForChangedSettings ();
	}
	
	void applyOptionsBtn (){
		if (Core.UI.mainMenu.VideoMenu.gameObject.activeInHierarchy){
			Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.video;
		}
		
		if (Core.UI.mainMenu.AudioMenu.gameObject.activeInHierarchy){
			Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.audio;
		}
		
		if (Core.UI.mainMenu.ControlsMenu.gameObject.activeInHierarchy){
			Core.UI.mainMenu.applySettingsBoxDestination = MainMenu.ApplySettingsBoxDestination.controls;
		}
		
		applyOptionsSettings ();
	}
	
	void applyOptionsSettings (bool forceApply = false){
		// A pending change that needs a restart diverts to the restart box unless forceApply is
		// true, and nothing is saved in that case.
		if (Core.UI.mainMenu.restartNeeded && !forceApply){
			Core.UI.mainMenu.displayRestartBox ();
			return;
		}
		
		// A change of width or height stores the current screen size.
		if (Screen.width != PlayerPrefs.GetInt ("ScreenWidth") || Screen.height != PlayerPrefs.GetInt ("ScreenHeight")){
			PlayerPrefs.SetInt("ScreenWidth", Screen.width);
			PlayerPrefs.SetInt("ScreenHeight", Screen.height);
		}
		
		// GetHashCode turns the enum into the int stored under PostFXQuality.
		if (Core.UI.mainMenu.VideoMenu.postFXQuality.GetHashCode () != PlayerPrefs.GetInt ("PostFXQuality")){
			PlayerPrefs.SetInt ("PostFXQuality", Core.UI.mainMenu.VideoMenu.postFXQuality.GetHashCode ());
			Core.UI.mainMenu.VideoMenu.setPostFXQuality ();
		}
		
		
		if (Core.UI.mainMenu.VideoMenu.destVsync != PlayerPrefs.GetInt ("Vsync")){
			PlayerPrefs.SetInt ("Vsync", Core.UI.mainMenu.VideoMenu.destVsync);
			QualitySettings.vSyncCount = Core.UI.mainMenu.VideoMenu.destVsync;
		}
		
		// Volumes are read from the audio sliders and written only when they differ from the
		// stored values.
		if (Core.UI.mainMenu.AudioMenu.musicSlider.Magnitude != PlayerPrefs.GetFloat ("MusicVolume")){
			PlayerPrefs.SetFloat ("MusicVolume",Core.UI.mainMenu.AudioMenu.musicSlider.Magnitude);
		}
		
		if (Core.UI.mainMenu.AudioMenu.soundSlider.Magnitude != PlayerPrefs.GetFloat ("SoundVolume")){
			PlayerPrefs.SetFloat ("SoundVolume", Core.UI.mainMenu.AudioMenu.soundSlider.Magnitude);
		}
		
		if (Core.UI.mainMenu.VideoMenu.destLanguageCode != string.Empty){
			PlayerPrefs.SetString("LanguageCode", Core.UI.mainMenu.VideoMenu.destLanguageCode);
		}
		
		//refresh video
		Core.UI.mainMenu.VideoMenu.LanguageText.text =  Language.Get (PlayerPrefs.GetString("LanguageCode"), "UI");
		// Save flushes the preferences to disk before the menu checks again for changes.
		PlayerPrefs.Save();
		Core.UI.mainMenu.checkForChangedSettings ();
	}
	
	void revertOptionsSettings (){
		Core.UI.revertOptionsSettings ();
	}
	
	void postFXQualityBtn (){
		// The current label is compared with the localized "High". The new label is written as a
		// plain key, and LocalizedText.refresh is called after it.
		if (GetComponent<tk2dTextMesh>().text == Language.Get("High", "UI")){
			Core.UI.mainMenu.VideoMenu.postFXQuality = VideoMenu.PostFXQuality.Low;
			GetComponent<tk2dTextMesh>().text = "Low";
		} else {
			Core.UI.mainMenu.VideoMenu.postFXQuality = VideoMenu.PostFXQuality.High;
			GetComponent<tk2dTextMesh>().text = "High";
		}
		
		GetComponent<LocalizedText>().refresh ();
		Core.UI.mainMenu.checkForChangedSettings ();
	}
	
	void switchVsync (){
		// Vsync toggles between 0 and 1 and is held as pending until applied.
		if (Core.UI.mainMenu.VideoMenu.destVsync == 0){
			Core.UI.mainMenu.VideoMenu.destVsync = 1;
		} else {
			Core.UI.mainMenu.VideoMenu.destVsync = 0;
		}
		Core.UI.mainMenu.VideoMenu.refreshVsyncText ();
		Core.UI.mainMenu.checkForChangedSettings ();
	}
	
	void switchFullscreen (){
		if (Core.UI.mainMenu.VideoMenu.destFulscreen == 0){
			Core.UI.mainMenu.VideoMenu.destFulscreen= 1;
		} else {
			Core.UI.mainMenu.VideoMenu.destFulscreen = 0;
		}
		
		// Unlike vsync, fullscreen is written to PlayerPrefs and applied at once, using the stored
		// width and height.
		PlayerPrefs.SetInt("Fullscreen", Core.UI.mainMenu.VideoMenu.destFulscreen);
		Screen.SetResolution (PlayerPrefs.GetInt ("ScreenWidth"), PlayerPrefs.GetInt ("ScreenHeight"),Core.fullscreen);
		
		Core.UI.mainMenu.VideoMenu.refreshFullscreenText ();
		
		Core.refreshCursorLock ();
	}
	
	void switchRelativeControls (){
		// The stored preference, not the player, decides the new value: 0 becomes 1, and anything
		// else becomes 0.
		if (PlayerPrefs.GetInt ("RelativeControls") == 0){
			PlayerPrefs.SetInt("RelativeControls", 1);
			if (Core.Player != null){
				Core.Player.relativeControls = true;
			}
		} else{
			PlayerPrefs.SetInt("RelativeControls", 0);
			if (Core.Player != null){
				Core.Player.relativeControls = false;
			}
		}
		Core.UI.mainMenu.ControlsMenu.refreshRelativeControlsText ();
	}
	
	void switchPermadeath (){
		// Uses the text mesh cached in Awake and toggles by comparing with the localized "Off".
		// Any other text, including "On", switches permadeath off.
		if (textMesh.text == Language.Get("Off","UI")){
			this.textMesh.text = Language.Get("On","UI");
			Core.currentProfile.hardcoreMode = true;
		}
		else{
			this.textMesh.text = Language.Get("Off","UI");
			Core.currentProfile.hardcoreMode = false;
		}
		
	}
	
	void switchSkipPrologue (){
		// Same toggle pattern for skipping the tutorial, keyed on the localized "No".
		if (textMesh.text == Language.Get("No","UI")){
			this.textMesh.text = Language.Get ("Yes","UI");
			Core.skipTutorial = true;
		}
		else{
			this.textMesh.text = Language.Get("No","UI");
			Core.skipTutorial = false;
		}
	}
	void doSpecialDialogueOption (){
		// The GameObject's name identifies the special dialogue option.
		Core.UI.dialogueWindow.doSpecialDialogueOption (name);
	}
	
	void enterItemsDialogue (){
		Core.UI.dialogueWindow.enterItemsDialogue ();
	}
	
	void exitItemsDialogue (){
		Core.UI.dialogueWindow.exitItemsDialogue ();
	}
	
	void showTrading (){
		Core.UI.dialogueWindow.openTrade ();
	}
	
	void closeTrading (){
		Core.UI.dialogueWindow.closeTrade ();
	}
	
	void exitDialogue (){
		Core.UI.dialogueWindow.close();
	}
	
	void gossip (){
		Core.UI.dialogueWindow.gossip ();
	}
}
