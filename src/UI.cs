/*
 * Drives the game's screen overlays and player HUD: it fades two full-screen layers, flashes
 * blood, poison and noise effects, pulses the health bar and toggles the inventory, hotbar and
 * crafting panels. Most of its state lives on the static Core object, which it reads for player
 * status and writes for input locks, pause and scene flags. initBuild, initNewGame and
 * initLoadGame are coroutines that order fades, waits and scene loads, and they carry the chosen
 * profile settings across the load. The overlay loops keep going through tween callbacks or
 * delayed invokes until the player's condition clears.
 */
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class UI : MonoBehaviour
{
	public LevelingMenu LevelingMenu;

	public GameObject simpleVignette;

	public Transform poisonOverlay;

	public tk2dBaseSprite noise;

	public GameObject helpScreen;

	public tk2dBaseSprite healthBarFull;

	public GameObject padlock;

	public tk2dTextMesh clock;

	public GameObject blackScreen;

	public GameObject blackScreenTop;

	public Journal journal;

	public GameObject videoOverlay;

	public Transform JournalInfoPopup;

	public Transform skillsMenu;

	public MainMenu mainMenu;

	public Transform rainOverlay;

	/// <summary>
	/// Logo instance that initBuild spawns under this UI and fades in and then out.
	/// </summary>
	private GameObject bellatiaLogo;

	public GameObject bars;

	public GameObject EarlyAccessEndScreen;

	public GameObject closeCurrentMenuBtn;

	public EnemyHealthBar enemyHealthBar;

	public GameObject loadingScreen;

	/// <summary>
	/// Created lazily by initBuansheeOverlay; wantToRemoveBansheeOverlay destroys it once it is
	/// fully transparent. Null means no overlay exists.
	/// </summary>
	public tk2dSprite bansheeOverlay;

	/// <summary>
	/// Guard flag. poisonOverlayLoop sets it and clears it once no condition holds, and
	/// startPoisonOverlay checks it so that only one loop runs.
	/// </summary>
	public bool poisonOverlayOn;

	public InteractiveItem currentInteractiveItem;

	public Cursor cursor;

	public DialogueWindow dialogueWindow;

	private bool tweeningHealthBar;

	public GameObject savingIndicator;

	public tk2dTextMesh alphaVersionTxt;

	public GameObject biomeMessage;

	private void Start()
	{
		// The RC suffix appears only when RCVersion is positive. For example, major 1, minor 2 and
		// RC 3 give the localized label followed by "1.2 RC 3".
		if (Core.RCVersion > 0)
		{
			alphaVersionTxt.text = Language.Get("alpha", "UI") + " " + Core.majorVersion + "." + Core.minorVersion + " RC " + Core.RCVersion;
		}
		else
		{
			alphaVersionTxt.text = Language.Get("alpha", "UI") + " " + Core.majorVersion + "." + Core.minorVersion;
		}
		// In the main menu the click subscription and the noise layer are skipped. The journal
		// below is hidden in either case.
		if (!Core.mainMenu)
		{
			init();
		}
		journal.gameObject.SetActive(false);
	}

	public void showSavingIndicator()
	{
		// Skipped until world generation has finished, when there is no player, and during the
		// player's first play.
		if (Core.worldGenFinished() && Core.Player != null && !Core.Player.firstPlay)
		{
			savingIndicator.SetActive(true);
			Core.tweenAlphaInChildren(savingIndicator, 1f, 1f);
			// Fades the indicator out after 2 s. The object stays active at zero alpha.
			Core.Controller.Invoke(() => {
				Core.tweenAlphaInChildren(savingIndicator, 0f, 1f);
			}, 2f, false);
		}
	}

	public void hideVisibleUI()
	{
		// Toggles on hotbar visibility. Hiding also hides the bars, the noise and the journal
		// popup. Showing restores everything except the journal popup.
		if (Core.Hotbar.thisUI.gameObject.activeInHierarchy)
		{
			Core.Hotbar.thisUI.gameObject.SetActive(value: false);
			bars.SetActive(value: false);
			Core.UI.noise.gameObject.SetActive(value: false);
			Core.UI.JournalInfoPopup.gameObject.SetActive(value: false);
			Core.HideUI = true;
		}
		else
		{
			Core.Hotbar.thisUI.gameObject.SetActive(value: true);
			Core.UI.noise.gameObject.SetActive(value: true);
			bars.SetActive(value: true);
			Core.HideUI = false;
		}
	}

	private void init()
	{
		// Each call adds one more subscription to onInstantClick.
		Core.InputScript.onInstantClick += new clickDelegate(onInstantClick);
		noise.gameObject.SetActive(value: true);
	}

	public void hidePlayerUI()
	{
		// Each panel is null-checked, so this works when any of these systems is absent.
		if (Core.Inventory != null && Core.Inventory.thisUI != null)
		{
			Core.Inventory.thisUI.SetActive(value: false);
		}
		if (Core.Hotbar != null && Core.Hotbar.thisUI != null)
		{
			Core.Hotbar.thisUI.SetActive(value: false);
		}
		if (Core.Crafting != null && Core.Crafting.thisUI != null)
		{
			Core.Crafting.thisUI.SetActive(value: false);
		}
		if (Core.Player != null)
		{
			if (Core.Player.openedItemInventory != null && Core.Player.openedItemInventory.thisUI != null)
			{
				Core.Player.openedItemInventory.thisUI.SetActive(value: false);
			}
			// Objects attached to the player are hidden along with the panels so they follow HUD
			// visibility.
			for (int i = 0; i < Core.Player.attachedGameObjects.Count; i++)
			{
				Core.Player.attachedGameObjects[i].SetActive(value: false);
			}
		}
		if (bars != null)
		{
			bars.SetActive(value: false);
		}
	}

	public void showPlayerUI()
	{
		// Mirrors hidePlayerUI and re-enables the same objects in the same order.
		if (Core.Inventory != null && Core.Inventory.thisUI != null)
		{
			Core.Inventory.thisUI.SetActive(value: true);
		}
		if (Core.Hotbar != null && Core.Hotbar.thisUI != null)
		{
			Core.Hotbar.thisUI.SetActive(value: true);
		}
		if (Core.Crafting != null && Core.Crafting.thisUI != null)
		{
			Core.Crafting.thisUI.SetActive(value: true);
		}
		if (Core.Player != null)
		{
			if (Core.Player.openedItemInventory != null && Core.Player.openedItemInventory.thisUI != null)
			{
				Core.Player.openedItemInventory.thisUI.SetActive(value: true);
			}
			for (int i = 0; i < Core.Player.attachedGameObjects.Count; i++)
			{
				Core.Player.attachedGameObjects[i].SetActive(value: true);
			}
		}
		bars.gameObject.SetActive(value: true);
	}

	public void tweenBlackScreen(Color _color, float _time)
	{
		// The layer is activated first so the fade is visible. onTweenedBlackScreen deactivates it
		// only when the target alpha was 0, so a fade to opaque leaves it covering the screen.
		blackScreen.SetActive(value: true);
		// The independent update makes the fade ignore Time.timeScale, so it still runs while the
		// game is paused.
		DOTween.To(() => blackScreen.GetComponent<tk2dSprite>().color, delegate(Color x)
		{
			blackScreen.GetComponent<tk2dSprite>().color = x;
		}, _color, _time).OnComplete(onTweenedBlackScreen)
			.SetUpdate(isIndependentUpdate: true);
	}

	private void onTweenedBlackScreen()
	{
		// The tween ends at the exact target color, so a target alpha of 0 matches this equality.
		if (blackScreen.GetComponent<tk2dSprite>().color.a == 0f)
		{
			blackScreen.SetActive(value: false);
		}
	}

	public void tweenBlackScreenTop(Color _color, float _time)
	{
		// Same pattern as tweenBlackScreen, applied to the top layer that the intro and new-game
		// sequences use.
		blackScreenTop.SetActive(value: true);
		DOTween.To(() => blackScreenTop.GetComponent<tk2dSprite>().color, delegate(Color x)
		{
			blackScreenTop.GetComponent<tk2dSprite>().color = x;
		}, _color, _time).OnComplete(onTweenedBlackScreenTop)
			.SetUpdate(isIndependentUpdate: true);
	}

	private void onTweenedBlackScreenTop()
	{
		if (blackScreenTop.GetComponent<tk2dSprite>().color.a == 0f)
		{
			blackScreenTop.SetActive(value: false);
		}
	}

	public IEnumerator initBuild()
	{
		tk2dSprite blackScreenTopSprite = blackScreenTop.GetComponent<tk2dSprite>();
		// Starts fully opaque white so that nothing shows until the main menu fades in.
		blackScreenTopSprite.color = new Color(1f, 1f, 1f, 1f);
		// With logos, the menu appears after 4.5 s: a 1 s wait, a 2 s hold that covers the 1 s
		// fade-in, then 1.5 s after the fade-out starts.
		if (!Core.dontPlayIntroLogos)
		{
			yield return new WaitForSeconds(1f);
			bellatiaLogo = Core.AddPrefab("UI/BELLATIALogo", new Vector3(0f, 500f, 0f), Quaternion.Euler(0f, 180f, 0f), Core.UI.gameObject);
			Core.tweenColor(bellatiaLogo, new Color(1f, 1f, 1f, 1f), 1f);
			yield return new WaitForSeconds(2f);
			Core.tweenColor(bellatiaLogo, new Color(1f, 1f, 1f, 0f), 1f);
			yield return new WaitForSeconds(1.5f);
		}
		mainMenu.gameObject.SetActive(value: true);
		tweenBlackScreenTop(new Color(1f, 1f, 1f, 0f), 1f);
		// Input is unlocked when the 1 s fade starts, not when it ends.
		Core.forbidInputs = false;
	}

	public IEnumerator initNewGame()
	{
		// Keeps the chosen settings and a copy of the profile list in locals so that they can be
		// written back after the scene load below.
		bool skipTutorial = Core.skipTutorial;
		bool smallWorld = Core.smallWorld;
		GameProfile currentProfile = Core.currentProfile;
		System.Collections.Generic.List<GameProfile> profiles = new System.Collections.Generic.List<GameProfile>(Core.profiles);
		Core.coreStarted = false;
		Core.forbidInputs = true;
		blackScreenTop.GetComponent<tk2dSprite>().color = new Color(0f, 0f, 0f, 0f);
		// The top layer goes from transparent to opaque black over 1 s while input is locked, and
		// the coroutine waits for that fade before loading.
		Core.tweenColor(blackScreenTop, new Color(0f, 0f, 0f, 1f), 1f);
		yield return Core.Controller.waitForSeconds(1f);
		if (Core.UI.mainMenu.newGameBox.activeInHierarchy)
		{
			Core.UI.mainMenu.hideNewGameBox();
		}
		Core.Controller.unloadTextures();
		Core.unpause();
		// The assignments after this call restore the values saved above and clear the main-menu
		// flag.
		Application.LoadLevel("nowySwiat_zborderami_2");
		Core.Controller.unloadTextures();
		Core.smallWorld = smallWorld;
		Core.mainMenu = false;
		Core.currentProfile = currentProfile;
		Core.profiles = profiles;
		Core.skipTutorial = skipTutorial;
	}

	public IEnumerator initLoadGame()
	{
		// Runs the whole new-game sequence first and only then sets both loading flags.
		yield return StartCoroutine(initNewGame());
		Core.loadingGame = true;
		Core.loadedGame = true;
	}

	public void quickLoadGame()
	{
		Core.coreStarted = false;
		// If a world generator exists, debug mode reloads the current scene and any other mode
		// loads the fixed generated-world scene. Without a generator the current scene is
		// reloaded.
		if (Core.WorldGenerator != null)
		{
			if (Core.debugMode)
			{
				Application.LoadLevel(Application.loadedLevelName);
			}
			else
			{
				Application.LoadLevel("Darkwood_randomWorld");
			}
		}
		else
		{
			Application.LoadLevel(Application.loadedLevelName);
		}
		// As in initLoadGame, the flags are set after the load has been requested.
		Core.mainMenu = false;
		Core.loadingGame = true;
		Core.loadedGame = true;
	}

	public void bloodOverlayHit(Color _color)
	{
		// Each hit spawns a new overlay tinted with _color. Alpha rises to 1 over 0.2 s, then the
		// delayed tween fades it to 0 over 0.5 s and destroys it, 0.7 s in all.
		tk2dSprite bloodOverlay = Core.AddPrefab("UI/BloodOverlay", Vector3.zero, Quaternion.Euler(90f, 0f, 0f), base.gameObject).GetComponent<tk2dSprite>();
		bloodOverlay.color = _color;
		DOTween.ToAlpha(() => bloodOverlay.color, delegate(Color x)
		{
			bloodOverlay.color = x;
		}, 1f, 0.2f);
		DOTween.ToAlpha(() => bloodOverlay.color, delegate(Color x)
		{
			bloodOverlay.color = x;
		}, 0f, 0.5f).SetDelay(0.2f).OnComplete(delegate
		{
			// The overlay may already have been destroyed when the fade completes, so it is
			// checked first.
			if (bloodOverlay != null)
			{
				Object.Destroy(bloodOverlay.gameObject);
			}
		});
		MotionBlur _motionBlur = Core.CamMain.GetComponent<MotionBlur>();
		// Kills tweens that target the blur component, completing them first, before the blur is
		// re-enabled.
		DOTween.Kill(_motionBlur, true);
		_motionBlur.enabled = true;
		// Raises the blur to 0.92 in 0.2 s and lowers it to 0 over 2 s. onMotionBlurFadeOut then
		// disables the effect.
		DOTween.Sequence().OnComplete(onMotionBlurFadeOut).Prepend(DOTween.To(() => _motionBlur.blurAmount, delegate(float x)
		{
			_motionBlur.blurAmount = x;
		}, 0.92f, 0.2f))
			.Append(DOTween.To(() => _motionBlur.blurAmount, delegate(float x)
			{
				_motionBlur.blurAmount = x;
			}, 0f, 2f))
			.Play();
	}

	private void onMotionBlurFadeOut()
	{
		Core.CamMain.GetComponent<MotionBlur>().enabled = false;
	}

	public void startPoisonOverlay()
	{
		// The flag keeps a second loop from starting. The sound fades in over 1 s, and the green
		// tint passed to bloodOverlayHit flashes the screen before the loop begins.
		if (!poisonOverlayOn)
		{
			if (AudioController.Instance != null)
			{
				AudioObject obj = AudioController.Play("poison_nois");
				if (obj != null)
				{
					obj.FadeIn(1f);
				}
			}
			bloodOverlayHit(new Color(0.1f, 1f, 0.1f, 1f));
			poisonOverlayLoop();
		}
	}

	private void poisonOverlayLoop()
	{
		poisonOverlayOn = true;
		// Each pass spawns two pooled overlays 10 units below this object. The first fades in from
		// 0 to 1 s and out from 1 to 2 s. The second fades in from 0.7 to 1.7 s and out from 1.7
		// to 2.7 s. Each returns to the pool when its fade-out ends.
		tk2dSprite _poison = Core.AddPrefab("UI/PoisonOverlay", base.transform.position - new Vector3(0f, 10f, 0f), Quaternion.Euler(90f, 0f, 0f), poisonOverlay.gameObject, useActivate: true).GetComponent<tk2dSprite>();
		DOTween.ToAlpha(() => _poison.color, delegate(Color x)
		{
			_poison.color = x;
		}, 1f, 1f);
		DOTween.ToAlpha(() => _poison.color, delegate(Color x)
		{
			_poison.color = x;
		}, 0f, 1f).SetDelay(1f).OnComplete(delegate
		{
			Core.RemovePooledPrefab(_poison.transform);
		});
		tk2dSprite _poison2 = Core.AddPrefab("UI/PoisonOverlay", base.transform.position - new Vector3(0f, 10f, 0f), Quaternion.Euler(90f, 0f, 0f), poisonOverlay.gameObject, useActivate: true).GetComponent<tk2dSprite>();
		DOTween.ToAlpha(() => _poison2.color, delegate(Color x)
		{
			_poison2.color = x;
		}, 1f, 1f).SetDelay(0.7f);
		DOTween.ToAlpha(() => _poison2.color, delegate(Color x)
		{
			_poison2.color = x;
		}, 0f, 1f).SetDelay(1.7f).OnComplete(delegate
		{
			Core.RemovePooledPrefab(_poison2.transform);
		});
		// Repeats every 1 s while the player is poisoned, on damaging ground, in an area effect
		// with a positive modifier, or hungry, so passes overlap. Otherwise it clears the flag and
		// fades the sound out over 1 s.
		if (Core.Player.poisoned || (Core.Player.ground != null && Core.Player.ground.damage > 0f) || (Core.Player.currentAreaEffect != null && Core.Player.currentAreaEffect.modifier > 0f) || Core.Player.hungry)
		{
			Invoke("poisonOverlayLoop", 1f);
		}
		else
		{
			poisonOverlayOn = false;
			AudioController.Stop("poison_nois", 1f);
		}
	}

	public void displayClock()
	{
		clock.gameObject.SetActive(value: true);
	}

	public void hideClock()
	{
		clock.gameObject.SetActive(value: false);
	}

	public void onInstantClick()
	{
		if (!Core.InputScript.didInstantAction)
		{
		}
	}

	public void startTweeningHealthBar()
	{
		// Starts the pulse only when DOTween reports no tween on healthBarFull.
		if (!DOTween.IsTweening(healthBarFull))
		{
			tweenHealthBar();
		}
	}

	public void tweenHealthBar()
	{
		// Pulses alpha between 0.4 and 1 every 0.4 s while bleeding, poisoned or hungry; each
		// completion schedules the next step, and otherwise it settles at full alpha. The loop ends
		// with its scene: a scene load destroys the bar.
		if (healthBarFull == null)
		{
			return;
		}
		if (Core.Player.bleeding || Core.Player.poisoned || Core.Player.hungry)
		{
			// The 0.5 threshold sets the direction: from 0.4 the bar climbs to 1, and from above
			// 0.5 it drops back to 0.4.
			if (healthBarFull.color.a <= 0.5f)
			{
				DOTween.ToAlpha(() => healthBarFull.color, delegate(Color x)
				{
					healthBarFull.color = x;
				}, 1f, 0.4f).OnComplete(tweenHealthBar);
			}
			else
			{
				DOTween.ToAlpha(() => healthBarFull.color, delegate(Color x)
				{
					healthBarFull.color = x;
				}, 0.4f, 0.4f).OnComplete(tweenHealthBar);
			}
		}
		else
		{
			DOTween.ToAlpha(() => healthBarFull.color, delegate(Color x)
			{
				healthBarFull.color = x;
			}, 1f, 1f);
		}
	}

	public void tweenNoise(float intensity = 0.2f)
	{
		// Calls DOKill on noise first. The default 0.2 is reached slowly over 7 s. Any other
		// intensity is reached in 1.5 s and then settles back through the default, so
		// tweenNoise(0.8) spikes to 0.8 and then drifts to 0.2 over 7 s.
		noise.DOKill();
		if (intensity == 0.2f)
		{
			DOTween.ToAlpha(() => noise.color, delegate(Color x)
			{
				noise.color = x;
			}, 0.2f, 7f);
		}
		else
		{
			DOTween.ToAlpha(() => noise.color, delegate(Color x)
			{
				noise.color = x;
			}, intensity, 1.5f).OnComplete(() => tweenNoise());
		}
	}

	public void showEndGame()
	{
		tweenBlackScreenTop(Color.black, 1f);
		// After the 1 s fade to black, calls Core.pause with on false and locks input.
		Core.Controller.Invoke(() => {
			Core.pause(on: false, 0f);
			Core.forbidInputs = true;
		}, 1f, true);
		// The end screen's children fade to opaque white during the same 1 s as the black fade.
		EarlyAccessEndScreen.SetActive(value: true);
		Core.tweenColorInChildren(EarlyAccessEndScreen, new Color(1f, 1f, 1f, 1f), 1f);
	}

	public void initBansheeOverlay()
	{
		// Only one overlay is kept; a new one is created only when none exists.
		if (bansheeOverlay == null)
		{
			bansheeOverlay = Core.AddPrefab("UI/BansheeOverlay", Vector3.zero, Quaternion.Euler(90f, 0f, 0f), base.gameObject).GetComponent<tk2dSprite>();
		}
	}

	public void wantToRemoveBansheeOverlay()
	{
		// Checks once per second. It destroys the overlay once its alpha is exactly 0 and
		// otherwise schedules itself again. It stops if the overlay is already gone.
		Core.Controller.Invoke(() => {
			if (Core.UI.bansheeOverlay != null)
			{
				if (bansheeOverlay.color.a == 0f)
				{
					Object.Destroy(bansheeOverlay.gameObject);
				}
				else
				{
					wantToRemoveBansheeOverlay();
				}
			}
		}, 1f, true);
	}

	public void revertOptionsSettings()
	{
		// Restores saved PlayerPrefs values over the options menu's pending changes, applying each
		// one only where the live value differs.
		if (Screen.width != PlayerPrefs.GetInt("ScreenWidth") || Screen.height != PlayerPrefs.GetInt("ScreenHeight"))
		{
			Screen.SetResolution(PlayerPrefs.GetInt("ScreenWidth"), PlayerPrefs.GetInt("ScreenHeight"), Core.fullscreen);
			Core.refreshCursorLock();
		}
		// For an int-backed enum, GetHashCode returns the underlying value, so this compares it
		// with the stored int.
		if (Core.UI.mainMenu.VideoMenu.postFXQuality.GetHashCode() != PlayerPrefs.GetInt("PostFXQuality"))
		{
			Core.UI.mainMenu.VideoMenu.postFXQuality = (VideoMenu.PostFXQuality)PlayerPrefs.GetInt("PostFXQuality");
			Core.UI.mainMenu.VideoMenu.PostFXQualityText.text = Language.Get(Core.UI.mainMenu.VideoMenu.postFXQuality.ToString(), "UI");
		}
		if (Core.UI.mainMenu.VideoMenu.destVsync != PlayerPrefs.GetInt("Vsync"))
		{
			Core.UI.mainMenu.VideoMenu.destVsync = PlayerPrefs.GetInt("Vsync");
			QualitySettings.vSyncCount = Core.UI.mainMenu.VideoMenu.destVsync;
			Core.UI.mainMenu.VideoMenu.refreshVsyncText();
		}
		if (Core.UI.mainMenu.AudioMenu.musicSlider.Magnitude != PlayerPrefs.GetFloat("MusicVolume"))
		{
			Core.UI.mainMenu.AudioMenu.musicSlider.Magnitude = PlayerPrefs.GetFloat("MusicVolume");
		}
		if (Core.UI.mainMenu.AudioMenu.soundSlider.Magnitude != PlayerPrefs.GetFloat("SoundVolume"))
		{
			Core.UI.mainMenu.AudioMenu.soundSlider.Magnitude = PlayerPrefs.GetFloat("SoundVolume");
		}
		// The language is always rewritten. restartNeeded is cleared before
		// checkForChangedSettings re-evaluates the menu.
		Core.UI.mainMenu.VideoMenu.LanguageText.text = Language.Get(PlayerPrefs.GetString("LanguageCode"), "UI");
		Core.UI.mainMenu.VideoMenu.destLanguageCode = PlayerPrefs.GetString("LanguageCode");
		Core.UI.mainMenu.restartNeeded = false;
		Core.UI.mainMenu.checkForChangedSettings();
	}

	private void OnGUI()
	{
	}
}
