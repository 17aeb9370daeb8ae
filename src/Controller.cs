/*
 * Runs the game clock and day/night cycle, and also holds shared music, audio-fade,
 * texture-unload, light-refresh and delayed-call helpers. The updateTime coroutine adds one minute
 * per tick through the CurrentTime setter, which copies the value into Core.time and recomputes
 * the global ambient shader colour. refreshTime then fires the day and night thresholds and
 * delegates and rewrites the UI clock. Awake loads shared settings and starts the periodic light
 * and texture loops, Start runs init outside the main menu, and initialize hooks the music
 * handlers and starts the clock. Sprites register per collection name in loadedTextures, and a
 * collection whose last sprite leaves is queued and later unloaded by a once-per-second loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.Audio;

using DG.Tweening;

/// <summary>
/// The component also runs in edit mode, which is why Awake, Update, the CurrentTime-driven ambient
/// update and the texture helpers check Application.isPlaying before touching play-mode state.
/// </summary>
[ExecuteInEditMode]
public class Controller : MonoBehaviour {
    /// <summary>
    /// NonSerialized keeps these subscriber lists out of Unity serialization. refreshTime calls
    /// onUpdateTime and onNewDay without a null check, so each needs a subscriber before the clock
    /// ticks; the other delegates used here are null-checked before each call.
    /// </summary>
    [NonSerialized]
    public controllerDelegate onUpdateTime;
    [NonSerialized]
    public controllerDelegate onNewDay;
    [NonSerialized]
    public controllerDelegate onDayStart;
    [NonSerialized]
    public controllerDelegate onEndNight;
    [NonSerialized]
    public controllerDelegate onSkipDay;
    [NonSerialized]
    public controllerDelegate onFeedStart;
    [NonSerialized]
    public controllerDelegate onNightStart;

    [SerializeField] bool playMusic;

    /// <summary>
    /// The setter applies the change at once through toggleMusic, which starts the playlist or
    /// stops music with a 0.3 s fade, and only in play mode.
    /// </summary>
    public bool PlayMusic {
        get { return playMusic; }
        set { playMusic = value; toggleMusic(); }
    }

    /// <summary>
    /// Seconds of scaled time per game minute; Awake overwrites it from the ControllerSettings
    /// prefab. At 0.01 a 1440-minute day takes about 14.4 s at timeScale 1.
    /// </summary>
    public float timeChangeInterval = 0.01f;

    [SerializeField] bool doUpdateTime;
    /// <summary>
    /// Stop and start both use the string name because StopCoroutine(string) only stops coroutines
    /// started by name. Setting false still starts the coroutine, but its loop condition fails at
    /// once and it ends.
    /// </summary>
    public bool DoUpdateTime {
        get { return doUpdateTime; }
        set {
            doUpdateTime = value;

            if (Application.isPlaying) {
                StopCoroutine("updateTime");
                StartCoroutine("updateTime");
            }
        }
    }

    /// <summary>
    /// Minutes in the 0..1439 cycle at which day and night begin; Awake replaces both with the
    /// ControllerSettings values.
    /// </summary>
    public float dayTime = 360;
    public float nightTime = 1100;

    [SerializeField] float ambientLight;
    public float AmbientLight {
        get { return ambientLight; }
        set { ambientLight = value; }
    }

    /// <summary>
    /// Minute of the current day. Writing the field directly, as SaveState.loadValues and
    /// useTimeSkip do, skips the Core.time copy and the ambient light update.
    /// </summary>
    [SerializeField] int currentTime;
    public int CurrentTime {
        get { return currentTime; }
        set {
            currentTime = value;
            Core.time = value;
            updateAmbientLight();
        }
    }

    public TimeAndDay CurrentTimeAndDay {
        get{ return new TimeAndDay(CurrentTime, day); }
    }

    /// <summary>
    /// Minutes since day 0; day 2 at minute 100 gives 1440 * 2 + 100 = 2980.
    /// </summary>
    public int totalTime {
        get { return 1440 * day + currentTime; }
    }

    public bool showSoundAlertRadius;

    public bool dummyBuild;
    public bool endAfterTutorial;
    public bool skipTutorial;
    public bool dontSpawnOutsideLocationsAtStart;
    public bool flyByMode;
    public bool hideCursor;

    public bool isHardNight;

    public int day;
    [HideInInspector] public Rain rain;
    public Events events;

    GameObject dayNotifier;

    public OnScreenSizeChange onScreenSizeChanged;
    Vector2 lastScreenSize;

    public float cameraZoom;

    public AudioMixer masterMixer;

    void Awake() {
        if (Application.isPlaying) {
            // In a built player Application.Quit ends the game; in the editor Quit is ignored, so
            // the log and the following call still run.
            if (dummyBuild) {
                Application.Quit();
                Debug.Log("Dummy", gameObject);
                Core.pauseEditor();
            }
            masterMixer = Resources.Load<AudioMixer>("MAIN_MIXER");
            lastScreenSize = new Vector2(Screen.width, Screen.height);

            // Forces hard nights on, overriding any inspector value, so the hunger, reward and
            // night-despawn branches in refreshTime, startDay and startBeforeDay are active.
            Core.Controller.isHardNight = true;
            getGlobalSettings();
            StartCoroutine(waitToUnloadTextures());
            StartCoroutine(waitToUpdateLogicLights());
        }
    }

    /// <summary>
    /// Starts a new pass every 0.2 s without waiting for the last; a pass takes one frame per
    /// light, so long lists can have overlapping passes.
    /// </summary>
    IEnumerator waitToUpdateLogicLights() {
        while (true) {
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(updateLogicLights());
        }
    }

    /// <summary>
    /// Refreshes one light per frame. Count and null are rechecked after each yield because the
    /// list can shrink between frames. A light named "Flashlight" lights nodes inside the player's
    /// flashlight collider bounds.
    /// </summary>
    public IEnumerator updateLogicLights() {
        for (int i = 0; i < logicLights.Count; i++) {
            yield return null;
            if (logicLights.Count > i && logicLights[i] != null) {
                logicLights[i].unlightGraphNodes();
                if (logicLights[i].gameObject.name == "Flashlight")
                    logicLights[i].lightGraphNodes(Core.Player.flashlightCollider.bounds);
                else
                    logicLights[i].lightGraphNodes();
            }
        }
    }

    public List<Light2D> logicLights = new List<Light2D>();

    /// <summary>
    /// Sprites currently using each collection, keyed by collection name; collectionsToUnload holds
    /// collections whose list has emptied and that wait for unloadTextures.
    /// </summary>
    public Dictionary<string, List<tk2dBaseSprite>> loadedTextures = new Dictionary<string, List<tk2dBaseSprite>>();
    public List<tk2dSpriteCollectionData> collectionsToUnload = new List<tk2dSpriteCollectionData>();

    /// <summary>
    /// Only acts in play mode with dynamic unloading enabled globally and on the sprite's
    /// collection. The name key is created before the materialInsts check, so a collection without
    /// material instances still gets an empty list but the sprite is not recorded.
    /// </summary>
    public void addToLoadedTextures(tk2dBaseSprite _sprite) {
        if (Application.isPlaying) {
            if (!Core.dynamicUnloadTextures)
                return;

            if (_sprite.Collection == null)
                return;
            if (!_sprite.Collection.dynamicUnload)
                return;
            if (!loadedTextures.ContainsKey(_sprite.Collection.name)) {
                loadedTextures.Add(_sprite.Collection.name, new List<tk2dBaseSprite>());
            }
            if (_sprite.Collection.materialInsts == null)
                return;
            // Assigns the first material instance's texture to the renderer's shared material,
            // which every renderer sharing that material sees; materialInsts needs at least one
            // entry.
            _sprite.GetComponent<Renderer>().sharedMaterial.mainTexture = _sprite.Collection.materialInsts[0].mainTexture;

            // Each sprite is stored once, so one removal fully deregisters it.
            if (!loadedTextures[_sprite.Collection.name].Contains(_sprite))
                loadedTextures[_sprite.Collection.name].Add(_sprite);
        }
    }

    /// <summary>
    /// When the last sprite of a collection is removed, the collection is queued once; collections
    /// never registered are ignored.
    /// </summary>
    public void removeFromLoadedTextures(tk2dBaseSprite _sprite) {
        if (Application.isPlaying) {
            if (!Core.dynamicUnloadTextures)
                return;

            if (_sprite.Collection == null)
                return;
            if (!_sprite.Collection.dynamicUnload)
                return;
            if (loadedTextures.ContainsKey(_sprite.Collection.name)) {
                loadedTextures[_sprite.Collection.name].Remove(_sprite);

                if (loadedTextures[_sprite.Collection.name].Count <= 0 && !collectionsToUnload.Contains(_sprite.Collection))
                    collectionsToUnload.Add(_sprite.Collection);
            }
        }
    }

    IEnumerator waitToUnloadTextures() {
        while (true) {
            yield return new WaitForSeconds(1);
            unloadTextures();
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip the next entry. The count is checked again because
    /// a sprite may have re-registered while the collection waited in the queue; such a collection
    /// stays queued until its list empties again.
    /// </summary>
    public void unloadTextures() {
        for (int i = collectionsToUnload.Count - 1; i >= 0; i--) {
            if (loadedTextures.ContainsKey(collectionsToUnload[i].name)) {
                if (loadedTextures[collectionsToUnload[i].name].Count == 0) {
                    collectionsToUnload[i].UnloadTextures();
                    collectionsToUnload.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Reads the serialized values of the Controller on the ControllerSettings prefab in Resources.
    /// The prefab is not instantiated, so its own Awake never runs; a missing prefab or component
    /// throws here.
    /// </summary>
    void getGlobalSettings() {
        Controller controller = (Resources.Load("ControllerSettings") as GameObject).GetComponent<Controller>();
        dayTime = controller.dayTime;
        nightTime = controller.nightTime;
        timeChangeInterval = controller.timeChangeInterval;
    }

    /// <summary>
    /// A day of -1 matches that minute on any day, so (600, -1) matches every day at minute 600,
    /// while (600, 3) matches only on day 3.
    /// </summary>
    public bool isCurrentTime(TimeAndDay _timeAndDay) {
        if (_timeAndDay.day != -1) {
            if (_timeAndDay.time == CurrentTime && _timeAndDay.day == day)
                return true;
        } else {
            if (_timeAndDay.time == CurrentTime)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Matches only the exact minute. The base time plus offset is wrapped into 0..1439, so dayTime
    /// 360 with offset -400 gives 1400.
    /// </summary>
    public bool isCurrentTime(TimeOfDay _timeOfDay) {
        if (_timeOfDay.daytime == Daytime.none)
            return false;

        float inTime = 0;

        if (_timeOfDay.daytime == Daytime.day)
            inTime = dayTime;
        else if (_timeOfDay.daytime == Daytime.night)
            inTime = nightTime;

        inTime += _timeOfDay.offset;

        if (inTime < 0)
            inTime = 1440 + inTime;
        if (inTime >= 1440)
            inTime -= 1440;

        // The cast truncates, so a fractional result such as 360.7 matches minute 360.
        if (CurrentTime == (int)inTime)
            return true;

        return false;
    }

    /// <summary>
    /// Signed minutes from now to the target; now at day 2 minute 1400 and target day 3 minute 20
    /// give 1440 + (20 - 1400) = 60.
    /// </summary>
    public int currentTimeDifference(TimeAndDay _time2) {
        int dayDifference = (_time2.day - day);
        int timeDifference = (_time2.time - CurrentTime);
        return dayDifference * 1440 + timeDifference;
    }

    /// <summary>
    /// Later targets count forward; a target more than 300 minutes earlier is read as tomorrow, and
    /// nearer earlier ones come back negative. At minute 1400, target 20 gives 1440 - 1400 + 20 =
    /// 60, target 1300 gives -100, and an equal target gives 0, so refreshTime's "== 0" checks
    /// match one exact minute. With dayTime 0 the before-day target -1 returns 0 at minute 1439.
    /// </summary>
    public int currentTimeDifference(int _time2) {
        if (_time2 > CurrentTime) {
            return _time2 - CurrentTime;
        } else if(Mathf.Abs(_time2 - CurrentTime) > 300 && _time2 < CurrentTime) {
            return 1440 - CurrentTime + _time2;
        }
        return _time2 - CurrentTime;
    }

    public void setDay(int dayId) {
        day = dayId;
    }

    public bool startingNightMode;

    public bool nightMode;

    public void startNightMode() {

    }

    public void endNightMode() {

    }

    /// <summary>
    /// Tweens the exposed mixer parameter "soundVol" to 0 or to the SoundVolume preference, which
    /// reads as 0 if it was never saved.
    /// </summary>
    public void fadeNonPlayerAudio(bool fadeOut, float _time) {
        if (fadeOut)
            masterMixer.DOSetFloat("soundVol", 0, _time);
        else
            masterMixer.DOSetFloat("soundVol", PlayerPrefs.GetFloat("SoundVolume"), _time);
    }

    /// <summary>
    /// Same as fadeNonPlayerAudio, plus "musicVol" toward 0 or the MusicVolume preference when
    /// musicToo is set.
    /// </summary>
    public void fadeAudio(bool fadeOut, float _time, bool musicToo, bool playerToo = true) {
        if (fadeOut) {
            masterMixer.DOSetFloat("soundVol", 0, _time);
            if (musicToo)
                masterMixer.DOSetFloat("musicVol", 0, _time);
        } else {
            masterMixer.DOSetFloat("soundVol", PlayerPrefs.GetFloat("SoundVolume"), _time);
            if (musicToo)
                masterMixer.DOSetFloat("musicVol", PlayerPrefs.GetFloat("MusicVolume"), _time);
        }
    }

    /// <summary>
    /// Only track 1 is checked because layers 2 and 3 are started only while track 1 exists.
    /// </summary>
    public bool isPlayingMusic() {
        if (musicTrack1 != null && musicTrack1.IsPlaying())
            return true;
        return false;
    }

    /// <summary>
    /// Each playing layer fades out over musicFadeInOutLength, but the references are cleared at
    /// once, so the enter methods return early until a new track 1 starts. nullTrack also clears
    /// the base track name.
    /// </summary>
    public void stopMusic(bool nullTrack = false) {
        if (nullTrack)
            musicTrack = null;

        if (musicTrack1 != null && musicTrack1.IsPlaying()) {
            musicTrack1.Stop(musicFadeInOutLength);
        }
        if (musicTrack2 != null && musicTrack2.IsPlaying()) {
            musicTrack2.Stop(musicFadeInOutLength);
        }
        if (musicTrack3 != null && musicTrack3.IsPlaying()) {
            musicTrack3.Stop(musicFadeInOutLength);
        }
        musicTrack1 = null;
        musicTrack2 = null;
        musicTrack3 = null;
    }

    public void crossFadeMusicTrack() {
    }

    /// <summary>
    /// Fade length in seconds for every layer fade-in and stop.
    /// </summary>
    float musicFadeInOutLength = 8;

    /// <summary>
    /// Stops the day playlist and reschedules itself 0.01 s after the clip ends to loop the night
    /// track until dawn. The call only restarts the track if track 1 is no longer playing, so an
    /// extra pending call is harmless.
    /// </summary>
    public void startNightMusic() {
        if (Core.dreams.dreaming)
            return;
        
        if (musicTrack1 == null || (musicTrack1 != null && !musicTrack1.IsPlaying())) {
            stopMusic();
            AudioController.StopMusic(musicFadeInOutLength);
            // Plays "<musicTrack>_1" at full volume; the returned object is null if nothing could
            // be played, which skips the fade and the rescheduling.
            musicTrack1 = AudioController.Play(musicTrack + "_1", 1, 0, 0);
            if (musicTrack1 != null) {
                musicTrack1.FadeIn(musicFadeInOutLength);
                Invoke(()=> {
                    if (!Core.isDay())
                        startNightMusic();
                }, musicTrack1.clipLength + 0.01f, true);
            }
        }
    }

    /// <summary>
    /// Replaces any running layers and starts layer 1 at _volume; layers 2 and 3 later copy that
    /// volume through _volumeFromScriptCall.
    /// </summary>
    public void startMusic(float _volume = 1) {
        if (Core.dreams.dreaming)
            return;
        stopMusic();

        musicTrack1 = AudioController.Play(musicTrack + "_1", _volume, 0, 0);

        if (musicTrack1 != null) {
            musicTrack1.FadeIn(musicFadeInOutLength);
        }
    }

    /// <summary>
    /// Adds the "_2" layer starting at track 1's audioTime so both stay in step. It needs a live
    /// track 1 and an existing "_2" audio item, and does nothing while the layer already plays.
    /// </summary>
    public void enterSecondMusicTrack() {
        if (Core.Controller.musicTrack1 == null)
            return;
        if (musicTrack2 == null || (musicTrack2 != null && !musicTrack2.IsPlaying())) {
            if (AudioController.GetAudioItem(musicTrack + "_2") != null) {
                musicTrack2 = AudioController.Play(musicTrack + "_2", musicTrack1._volumeFromScriptCall, 0, Core.Controller.musicTrack1.audioTime);
                if (musicTrack2 != null)
                    musicTrack2.FadeIn(musicFadeInOutLength);
            }
        }
    }

    /// <summary>
    /// A layer already fading out is skipped, so repeated calls issue one Stop.
    /// </summary>
    public void leaveSecondMusicTrack() {
        if (musicTrack2 != null && musicTrack2.IsPlaying() && !musicTrack2.isFadingOut)
            musicTrack2.Stop(musicFadeInOutLength);
    }

    /// <summary>
    /// Same scheme as the second layer for the "_3" combat layer, synced to track 1's audioTime.
    /// </summary>
    public void enterCombatMusic() {
        if (Core.Controller.musicTrack1 == null)
            return;
        if (musicTrack3 == null || (musicTrack3 != null && !musicTrack3.IsPlaying())) {
            if (AudioController.GetAudioItem(musicTrack + "_3") != null) {
                musicTrack3 = AudioController.Play(musicTrack + "_3", musicTrack1._volumeFromScriptCall, 0, Core.Controller.musicTrack1.audioTime);
                if (musicTrack3 != null)
                    musicTrack3.FadeIn(musicFadeInOutLength);
            }
        }
    }

    public void leaveCombatMusic() {
        if (musicTrack3 != null && musicTrack3.IsPlaying() && !musicTrack3.isFadingOut)
            musicTrack3.Stop(musicFadeInOutLength);
    }

    public float TimeScale {
        get {
            return Time.timeScale;
        }
        set {
            Time.timeScale = value;
        }
    }

    /// <summary>
    /// Base audio item name; the layers are this name plus "_1", "_2" and "_3".
    /// </summary>
    public string musicTrack;

    public AudioObject musicTrack1;
    public AudioObject musicTrack2;
    public AudioObject musicTrack3;
    public AudioObject biomeMusic;

    /// <summary>
    /// Skipped in edit mode and in the main menu, so init's lookups happen only in a game scene.
    /// </summary>
    void Start() {
        if (Application.isPlaying && !Core.mainMenu)
            init();
    }

    /// <summary>
    /// A day of 0 becomes 1 for a new game. It needs a "Scripts" child holding Rain and Events and
    /// a "DayNotifier" under Core.UI, or it throws. Core.time is synced here because the field may
    /// have been set without the setter.
    /// </summary>
    void init() {
        if (day == 0)
            day = 1;

        rain = transform.Find("Scripts").GetComponent<Rain>();
        events = transform.Find("Scripts").GetComponent<Events>();
        dayNotifier = Core.UI.transform.Find("DayNotifier").gameObject;

        Core.time = currentTime;
        
        // Update calls this delegate without a null check, so this subscription must exist before
        // the screen size first changes.
        onScreenSizeChanged += onScreenSizeChange;
    }

    void Update() {
        if (Application.isPlaying) {
            Vector2 sSize = new Vector2(Screen.width, Screen.height);
            if (lastScreenSize != sSize) {
                lastScreenSize = sSize;
                onScreenSizeChanged();
            }

            // Real time is used so inputs come back even while timeScale is 0.
            if (Core.forbidInputs && waitingToUnforbidInputs) {
                if (Time.realtimeSinceStartup - timeForbidInputs > reactivateInputsInterval) {
                    Core.forbidInputs = false;
                    waitingToUnforbidInputs = false;
                    Core.Player.checkInputs();
                }
            }

            // Runs slowDown * 10000 iterations of discarded work every frame, lengthening frame
            // time; 0 turns it off.
            if (slowDown > 0) {
                for (int i = 0; i < slowDown * 10000; i++) {
                    int x = i * i;
                }
            }
        }
    }

    void onScreenSizeChange() {
        Core.CamMain.setRenderTargets();
        Core.refreshCursorLock();
    }

    /// <summary>
    /// Handlers are added, not replaced, so each call adds another subscription to onNightStart and
    /// onDayStart.
    /// </summary>
    public void initialize() {
        toggleMusic();
        // The night track starts with the night; dawn stops it and brings the day playlist back.
        onNightStart += startNightMusic;
        onDayStart += () => { stopMusic(); toggleMusic(); };

        if (DoUpdateTime) {
            StopCoroutine("updateTime");
            StartCoroutine("updateTime");
        }
    }

    float timeForbidInputs;
    float reactivateInputsInterval;

    bool waitingToUnforbidInputs;

    /// <summary>
    /// Clears the current selection and click state, then blocks input until Update sees the
    /// interval pass in real time; forbidInputs(2) at realtime 10 unblocks on the first frame after
    /// 12. A new call restarts the window with the new length.
    /// </summary>
    public void forbidInputs(float _time) {

        Core.Player.deselectObject(true);
        Core.InputScript.clicked = false;
        Core.InputScript.lmbDown = false;
        Core.forbidInputs = true;
        timeForbidInputs = Time.realtimeSinceStartup;
        reactivateInputsInterval = _time;
        waitingToUnforbidInputs = true;
    }

    public void toggleMusic() {
        if (Application.isPlaying) {
            if (playMusic) {
                if (!Core.dreams.dreaming)
                    AudioController.PlayMusicPlaylist();
            } else {
                AudioController.StopMusic(0.3f);
            }
        }
    }

    /// <summary>
    /// Fades in over 3 s while a coroutine waits 6 s and then fades out over 3 s, so the notifier
    /// is fully visible from about 3 s to 6 s.
    /// </summary>
    void showDayNotifier() {
        dayNotifier.GetComponent<tk2dTextMesh>().text = Language.Get("Day", "UI") + " " + day;
        Core.tweenColor(dayNotifier, new Color(1, 1, 1, 1), 3);
        StartCoroutine(hideDayNotifier());
    }

    /// <summary>
    /// Chooses the reward item by the biome at the player's position, falling back to the meadow
    /// item when there is no biome or it is another type.
    /// </summary>
    void addNightSurviveReward() {
        Biome bioAtPlayerPos = Biome.getBiomeAtPos(Core.Player._transform.position);
        string itemWon = "exp_bio1_nightMushroom_01";
        if(bioAtPlayerPos != null) {
            if (bioAtPlayerPos.type == Biome.Type.meadow)
                itemWon = "exp_bio1_nightMushroom_01";
            else if (bioAtPlayerPos.type == Biome.Type.forest)
                itemWon = "exp_bio2_nightMushroom_01";
            else if (bioAtPlayerPos.type == Biome.Type.forest_mutated)
                itemWon = "exp_bio3_nightMushroom_01";
        }

        // The three unbraced ifs act as one condition: the item must exist in the item database
        // and the player's big location must have a night gift spot.
        if(!string.IsNullOrEmpty(itemWon) && Core.itemDB.getItem(itemWon, false) != null)
        if(Core.Player.whereAmI.bigLocation != null)
        if(Core.Player.whereAmI.bigLocation.nightGiftLocation != null) {            
            GameObject giftGO = Core.AddPrefab(
                "Objects/NightGift",
                Core.getYPos(Core.Player.whereAmI.bigLocation.nightGiftLocation.transform.position, PosType.normalDown1),
                Quaternion.Euler(90, 0, 0));

            if (giftGO != null) {
                Inventory giftInv = giftGO.GetComponent<Inventory>();
                if(giftInv != null) {
                    // Two of the biome item go in every time; only the first gift ever, guarded by
                    // the flag, also gets an extra slot and the note.
                    giftInv.addItemType(itemWon, 2);
                    if (!Core.flags.isFlagTrue("player_hadNightGift")) {
                        giftInv.addSlot();
                        giftInv.addItemType("note_nightGiftMushroom_01", 1);
                        Core.flags.setFlag("player_hadNightGift", true);
                    }
                }
            }
        }
    }

    IEnumerator hideDayNotifier() {
        yield return new WaitForSeconds(6);
        Core.tweenColor(dayNotifier, new Color(1, 1, 1, 0), 3);
    }

    public int slowDown;

    /// <summary>
    /// Time advances one minute per timeChangeInterval seconds, and is frozen while dreaming or
    /// while the player is in an outside location. Setting DoUpdateTime again restarts the one loop.
    /// </summary>
    IEnumerator updateTime() {
        while (DoUpdateTime) {
            yield return new WaitForSeconds(timeChangeInterval);
            // A skipped tick still waits its interval, so time pauses during dreams and outside
            // locations.
            if (!Core.dreams.dreaming && !Core.outsideLocations.playerInOutsideLocation) {
                CurrentTime += 1;
                refreshTime();
            }
        }
    }

    /// <summary>
    /// Called every tick and by skipDay. Each threshold below matches a single minute, so a minute
    /// jumped over by setting CurrentTime fires nothing. With the defaults they fall at 359
    /// before-day, 360 day start, 361 notifier, 950 warning, 1070 pre-hunger, 1100 night and 1150
    /// hunger.
    /// </summary>
    public void refreshTime() {
        // Midnight wraps to 0 and fires onNewDay, but the day counter rises in startDay at
        // dayTime, not here.
        if (CurrentTime >= 1440) {
            CurrentTime = 0;
            onNewDay();
            Core.Player.fedToday = false;
        }

        if (currentTimeDifference((int)dayTime - 1) == 0) {
            // tuż przed dniem, wszystko zasłonięte (budzik)
            startBeforeDay();
        }
        // CurrentTime is compared with a float, so this matches only when dayTime is a whole
        // number.
        if (CurrentTime == dayTime) {
            // dzień startuje; budzimy się
            startDay();
        }
        if (currentTimeDifference((int)dayTime + 1) == 0) {
            // trochę po dniu
            setDay(day);
            Core.nightScenarios.currentScenario = null;
            showDayNotifier();
            Core.Player.fedToday = false;
        }
        // Warns 150 minutes before night, and only on hard nights.
        if (currentTimeDifference((int)nightTime - 150) == 0 && Core.Controller.isHardNight) {
            Core.Player.displayMessage(Language.Get("Playermsg_nightComing", "UI"));
        }

        // Night start refreshes ambient colours, applies the chosen scenario, runs onNightStart
        // (startNightMusic after initialize) and re-randomizes the night worm event's start.
        if (CurrentTime == nightTime) {
            Core.CamMain.setAmbientColors();
            if (Core.nightScenarios.currentScenario != null)
                Core.nightScenarios.currentScenario.setMe();
            if (onNightStart != null)
                onNightStart();

            RandomEvent _spawnWorm = Core.events.getEvent("spawnNightWorm");
            if (_spawnWorm != null) {
                _spawnWorm.randomizeStartTime();
            }
        }
        if (currentTimeDifference((int)nightTime - 30) == 0 && isHardNight && !Core.Player.ignoreNightSickness) {
            Core.Player.startPreHunger();
            if (onFeedStart != null)
                onFeedStart();
        }
        if (currentTimeDifference((int)nightTime + 50) == 0 && isHardNight) {
            tryToActivateHunger();
        }

        // Called without a null check; see the delegate fields.
        onUpdateTime();

        updateAmbientLight();

        Core.UI.clock.text = normalTime();
        Core.UI.clock.Commit();
    }

    /// <summary>
    /// Jumps straight to dayTime and refreshes once, so startDay runs and the day counter rises,
    /// but the before-day minute is passed over and its reward and black screen do not happen. The
    /// dayTime + 1 step fires on the next tick as usual.
    /// </summary>
    public void skipDay() {
        CurrentTime = (int)dayTime;
        refreshTime();
        if (Core.rain.Raining)
            Core.rain.stopRain();
        if (onSkipDay != null)
            onSkipDay();
    }

    /// <summary>
    /// Hard nights clear night objects, nocturnal characters, the scenario and any open inventory
    /// before the day counter rises. Spawner flags are reset for the coming night, then onDayStart
    /// runs and the game saves.
    /// </summary>
    public void startDay() {
        if (isHardNight) {
            if (Core.WorldGenerator != null) {
                Core.WorldGenerator.despawnNightObjects();
                Core.randomWorldObjects.resetObjects();
                Core.WorldGenerator.despawnRandomObjects();
                Core.WorldGenerator.spawnRandomObjects();
            }
            if (Core.nightScenarios.currentScenario != null)
                Core.nightScenarios.currentScenario.alreadyChosen = true;

            Core.CharacterSpawner.despawnNocturnalCharacters();
            Core.nightScenarios.currentScenario = null;
            if (Core.Player.openedItemInventory != null)
                Core.Player.openedItemInventory.hide();
        }

        day++;
        Core.CamMain.setAmbientColors();

        if (Core.nightScenarios.nightPresets != null)
            Core.nightScenarios.nightPresets.addPresetStuff();

        Core.CharacterSpawner.spawnedShadows = false;
        Core.CharacterSpawner.shadowsPaused = false;
        Core.CharacterSpawner.shadowsRemove = false;
        Core.CharacterSpawner.spawnNocturnalCharacters = true;

        if (onDayStart != null)
            onDayStart();
        Core.saveManager.Save(true, true, false);
    }

    /// <summary>
    /// With timeScale 1 the black screen fades in over 1.5 s, starts fading out at 2.6 s, and at
    /// 3.11 s is tweened to transparent black in 0.1 s; the delays are timescale-dependent. It also
    /// grants the night gift, 20 karma points and advances the scenario id.
    /// </summary>
    public void startBeforeDay() {
        if (isHardNight) {
            Core.UI.blackScreen.GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 0);
            Core.UI.tweenBlackScreen(new Color(1, 1, 1, 1), 1.5f);
            Core.Controller.Invoke(() => {
                Core.UI.tweenBlackScreen(new Color(1, 1, 1, 0), 1.5f);
            }, 2.6f, true);
            Core.Controller.Invoke(() => {
                Core.UI.tweenBlackScreen(new Color(0, 0, 0, 0), 0.1f);
            }, 3.11f, true);

            // add nightSurvive reward
            addNightSurviveReward();

            Core.flags.karmaPoints += 20;


            Core.nightScenarios.scenarioId++;
        }
    }

    /// <summary>
    /// Applies hunger only when the player was not fed today and does not ignore night sickness.
    /// </summary>
    public void tryToActivateHunger() {
        if (!Core.Player.fedToday && !Core.Player.ignoreNightSickness) {
            InvItemEffect effect = new InvItemEffect();
            effect.type = CharacterEffectType.hunger;
            effect.duration = 200;
            effect.interval = 0.5f;
            effect.modifier = 1;
            Core.Player.effects.activate(effect);
        }
    }

    /// <summary>
    /// Minutes since a source time, wrapping over midnight. A source equal to CurrentTime gives 0.
    /// The days argument is ignored.
    /// </summary>
    public int getElapsedTime(int _sourceTime, int days = 0) {
        // Source 1400 with the clock at 20 gives 1440 - 1400 + 20 = 60.
        if (_sourceTime <= CurrentTime) {
            return CurrentTime - _sourceTime;
        } else {
            return 1440 - _sourceTime + CurrentTime;
        }
    }

    public string normalTime() {
        return toNormalTime(CurrentTime);
    }

    /// <summary>
    /// Maps game minutes onto a displayed clock. The day part (0..nightTime) is stretched over
    /// the 12 hours from 08:00, and night (nightTime..1440) over the 12 hours from 20:00. With
    /// nightTime 1100, minute 550 shows 480 + 550 * 720 / 1100 = 840, which is 14:00, and minute
    /// 1440 shows 1200 + 720 = 1920, which wraps to 480, or 08:00.
    /// </summary>
    public string toNormalTime(int theTime) {
        StringBuilder sb = new StringBuilder();

        int timeInHours = 0;
        if (theTime < nightTime) {
            timeInHours = 480 + (int) (theTime * 720 / nightTime);
        } else {
            timeInHours = 1200 + (int) ((theTime - nightTime) * 720 / (1440 - nightTime)); 
        }
        if (timeInHours > 1440)
            timeInHours -= 1440;
        int timeMinutes = timeInHours % 60;
        timeInHours = timeInHours / 60;

        string hourString = timeInHours.ToString();
        if (hourString.Length == 1) {
            hourString = "0" + hourString;
        }
        string minuteString = timeMinutes.ToString();
        if (minuteString.Length == 1) {
            minuteString = "0" + minuteString;
        }
        // Produces the localized "time" label, a colon and space, then hours and minutes each
        // padded to two digits.
        sb.Append(Language.Get("time", "UI") + ": ").Append(hourString).Append(":").Append(minuteString).Append(string.Empty);
        return sb.ToString();
    }

    /// <summary>
    /// During the day at or before minute 1140 it jumps to nightTime - 35 (1065 with defaults), so
    /// the pre-hunger and night steps still fire. It writes the field, so Core.time and ambient
    /// light lag until the next tick.
    /// </summary>
    public void useTimeSkip() {
        if (Core.isDay())
            if (currentTime <= 1140)
                currentTime = (int)nightTime - 35;
    }

    void OnApplicationQuit() {
    }

    /// <summary>
    /// Linearly blends the ambient keyframes around the current minute and publishes the result as
    /// the global "_AmbientColor". aB is the last key earlier than CurrentTime and aF the first key
    /// at or after it, which assumes Core.AmbientColors is sorted by time.
    /// </summary>
    void updateAmbientLight() {
        List<float> times = new List<float>();
        AmbientColor aF = new AmbientColor();
        AmbientColor aB = new AmbientColor();
        bool found = false;

        if (Application.isPlaying)
        if (Core.AmbientColors != null) {
            for (int i = 0; i < Core.AmbientColors.Count; i++) {
                times.Add(Core.AmbientColors[i].time);
                if (!found) {
                    if (CurrentTime > Core.AmbientColors[i].time) {
                        aB = Core.AmbientColors[i];
                    } else {
                        found = true;
                        aF = Core.AmbientColors[i];
                    }
                }
            }
        }

        float dist = aF.time - aB.time;
        float diff = aF.time - CurrentTime;
        // aB is weighted by diff / dist and aF by the rest; keys at 300 and 400 with CurrentTime
        // 350 give diff 50, dist 100, and an even mix. A zero dist yields NaN, which is replaced
        // by opaque black.
        Color newAmb = aB.color * diff / dist + aF.color * (1 - diff / dist);
        if (float.IsNaN(newAmb.r)) {
            newAmb = new Color(0, 0, 0, 1);
        }

        Shader.SetGlobalColor("_AmbientColor", newAmb);
    }

    /// <summary>
    /// Only acts while inputs are forbidden; it ends a playing intro and skips any dream
    /// transition.
    /// </summary>
    public void skipCurrentMovie() {
        if (Core.forbidInputs) {
            if (Core.WorldGenerator != null)
            if (Core.WorldGenerator.playingIntro)
                Core.WorldGenerator.activatePlayer();
            if (Core.dreams != null)
                if (Core.dreams.currentTransition != null)
                    Core.dreams.currentTransition.skip();
        }
    }

    /// <summary>
    /// Children are collected first because destroying them while enumerating the transform would
    /// change the list being walked.
    /// </summary>
    private void KillChildren(Transform destTransform) {
        GameObject[] destroys = new GameObject[destTransform.childCount];
        int i = 0;
        foreach (Transform child in destTransform) {
            destroys[i++] = child.gameObject;
        }

        for (i = 0; i < destroys.Length; i++)
            DestroyImmediate(destroys[i]);
    }

    /// <summary>
    /// Needs a Locations or SubLocations root and a LocationMarkers or SubLocationMarkers root, or
    /// it logs an error and stops. The non-"Sub" names win when both exist; every marker child must
    /// carry a LocationMarker.
    /// </summary>
    public void refreshLocations() {
        if (GameObject.Find("Locations") == null && GameObject.Find("SubLocations") == null) {
            Debug.LogError("Brak GameObjectu Locations lub SubLocations!");
            return;
        }
        if (GameObject.Find("LocationMarkers") == null && GameObject.Find("SubLocationMarkers") == null) {
            Debug.LogError("Brak GameObjectu LocationMarkers lub SubLocationMarkers!");
            return;
        }

        if (GameObject.Find("Locations"))
            KillChildren(GameObject.Find("Locations").transform);
        else if (GameObject.Find("SubLocations"))
            KillChildren(GameObject.Find("SubLocations").transform);

        Transform markersTransform;
        if (GameObject.Find("LocationMarkers")) {
            markersTransform = GameObject.Find("LocationMarkers").transform;
        } else {
            markersTransform = GameObject.Find("SubLocationMarkers").transform;
        }

        for (int i = 0; i < markersTransform.childCount; i++) {
            markersTransform.GetChild(i).GetComponent<LocationMarker>().refresh();
        }

        destroyDuplicateCores();
    }

    /// <summary>
    /// Destroys every object tagged "Core" except this component's own GameObject.
    /// </summary>
    public void destroyDuplicateCores() {
        GameObject[] cores = GameObject.FindGameObjectsWithTag("Core");
        for (int i = 0; i < cores.Length; i++) {
            if (cores[i] != gameObject)
                DestroyImmediate(cores[i]);
        }
    }

    public void refreshLocation(LocationMarker marker) {
        marker.refresh();
        destroyDuplicateCores();
    }

    public List<object> copiedList;
    public object copiedObj;

    /// <summary>
    /// Slows or speeds time and the pitch of audio playing at the start. The wait is in scaled
    /// time, so duration * magnitude scaled seconds is about duration real seconds: magnitude 0.5
    /// and duration 2 wait 1 scaled second. Only audio captured at the start gets its pitch reset
    /// to 1.
    /// </summary>
    public IEnumerator alterTimeScale(float duration, float magnitude) {
        Time.timeScale = magnitude;

        AudioObject[] audioObjects = AudioController.GetPlayingAudioObjects(false);
        for (int i = 0; i < audioObjects.Length; i++) {
            audioObjects[i].pitch = magnitude;
        }
        yield return new WaitForSeconds(duration * magnitude);
        Time.timeScale = 1;
        for (int i = 0; i < audioObjects.Length; i++) {
            audioObjects[i].pitch = 1;
        }
    }

    /// <summary>
    /// Measured in real time, so timeScale does not stretch the delay.
    /// </summary>
    public IEnumerator waitToActivate(GameObject destGO, float time, bool active) {
        float endTime = Time.realtimeSinceStartup + time;
        while (Time.realtimeSinceStartup < endTime) {
            yield return null;
        }
        destGO.SetActive(active);
    }


    // Funkcje Invoke:
    
    public void waitFramesAndRun(System.Action act, int frames) {
        // With frames at 0 or less the coroutine reaches act() inside StartCoroutine, so it runs
        // immediately.
        StartCoroutine(coWaitFramesAndRun(act, frames));
    }

    private IEnumerator coWaitFramesAndRun(System.Action act, int frames) {
        for(int i = 0; i < frames; i++) {
            yield return null;
        }
        act();
    }

    /// <summary>
    /// The coroutine runs on destMono, so the delay is cancelled if that object is disabled or
    /// destroyed.
    /// </summary>
    public void Invoke(MonoBehaviour destMono, System.Action act, float t, bool timeScaleDependent) {
        destMono.StartCoroutine(coInvoke(act, t, timeScaleDependent));
    }

    public void Invoke(System.Action act, float t, bool timeScaleDependent = false) {
        StartCoroutine(coInvoke(act, t, timeScaleDependent));
    }

    /// <summary>
    /// The real-time branch polls once per frame and keeps working at timeScale 0; the other branch
    /// waits in scaled time. Either way act runs on the first frame after the delay.
    /// </summary>
    private IEnumerator coInvoke(System.Action act, float t, bool timeScaleDependent) {
        if (!timeScaleDependent) {
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + t) {
                yield return null;
            }
            act();
        } else {
            yield return new WaitForSeconds(t);
            act();
        }
    }

    /// <summary>
    /// Returns the Coroutine so a calling coroutine can yield on it and wait in real time.
    /// </summary>
    public Coroutine waitForSeconds(float t) {
        return StartCoroutine(waitForRealSeconds(t));
    }

    public IEnumerator waitForRealSeconds(float t) {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + t) {
            yield return null;
        }
    }
    #region SaveState

    /// <summary>
    /// Holds only the minute and day. loadValues writes the fields directly, skipping the
    /// CurrentTime setter, so Core.time and the ambient colour update only on a later set or in
    /// init.
    /// </summary>
    public class SaveState {
        public int currentTime;
        public int day;
        public SaveState() { }

        public SaveState(Controller controller) {
            this.currentTime = controller.currentTime;
            this.day = controller.day;
        }

        public void loadValues(Controller controller) {
            controller.currentTime = currentTime;
            controller.day = day;
        }
    }

    #endregion SaveState
}
