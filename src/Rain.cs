using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;

public class Rain : MonoBehaviour{
    List<Vector3> spawnPoints = new List<Vector3>();
    float pointNumberX;
    float pointNumberY;
    float pointDistance = 100f;
    float spawnInterval = 1f;

    RaycastHit hit;

    public Transform rainClouds;
    public AudioObject rainAO;
    [SerializeField]
    bool raining;
    public bool rainToday;
    public float timeToStart;
    public float lightningTime;
    public float preRainLightningTime;
    public bool preRainLightning;
    public float duration;
    public float insideVolume = 0.1f;
    bool canSpawnDroplets = true;
    public bool Raining {
        set {
#if UNITY_EDITOR
            if (value == true) {
                startRain(false);
            }
            else {
                stopRain();
            }
#else
        if (value == true) {
            startRain();
        } else {
            stopRain();
        }
#endif
            if (Application.isPlaying == false) {
                raining = value;
            }
        }
        get {
            return raining;
        }
    }

    void Start() {
        if(Core.mainMenu == false) {
            init();
        }
    }

    public void init() {
        rainClouds = GameObject.Find("Clouds").transform.Find("Clouds_raining");

        if (Core.loadingGame == false) {
            setUpNextRain();
            onNewDay();
        }

        if (Raining == true) {
            startRain(true);
        }

        Core.Controller.onUpdateTime += onUpdateTime;
        Core.Controller.onNewDay += onNewDay;

        pointNumberX = Screen.width / 70;
        pointNumberY = Screen.height / 70;

        for (int x = 0; x < pointNumberX; x++) {
            for (int y = 0; y < pointNumberY; y++) {
                spawnPoints.Add(new Vector3(x * pointDistance, 0, y * pointDistance));
            }
        }
    }

    public void hide() {
        if (raining) {
            rainClouds.gameObject.SetActive(false);
            if (Core.UI.rainOverlay != null) {
                Core.UI.rainOverlay.Find("rain_overlay_def").gameObject.SetActive(false);
            }
            if (rainAO != null) {
                rainAO.Stop(2f);
            }
            canSpawnDroplets = false;
        }
    }

    public void unhide() {
        if (raining) {
            rainClouds.gameObject.SetActive(true);
            if (Core.UI.rainOverlay != null) {
                Core.UI.rainOverlay.Find("rain_overlay_def").gameObject.SetActive(true);
            }
            if (rainAO != null) {
                rainAO.Play(0);
                rainAO.volume = 0;
                rainAO.FadeIn(2f);
            } else {
                rainAO = AudioController.Play("rain_heavy_outside");
                rainAO.FadeIn(10f);
            }


            canSpawnDroplets = true;
        }

    }

    void fadeInClouds() {
        if (rainClouds != null) {
            rainClouds.gameObject.SetActive(true);
            rainClouds.GetComponent<Renderer>().material.DOColor(new Color(0, 0, 0, 0.6f), 20);
        }
    }
    void fadeOutClouds() {
        if (rainClouds != null) {
            rainClouds.GetComponent<Renderer>().material.DOColor(new Color(0, 0, 0, 0.0f), 20).OnComplete(deactivateClouds);
        }
    }
    void fadeInOverlay() {

        Core.UI.rainOverlay = Core.AddPrefab("UI/rain_overlay", Vector3.zero, Quaternion.identity, Core.UI.gameObject).transform;
        tk2dSprite rainSprite = Core.UI.rainOverlay.Find("rain_overlay_def").GetComponent<tk2dSprite>();
        DG.Tweening.DOTween.To(() => rainSprite.color, x => rainSprite.color = x, new Color(1, 1, 1, 0.5f), 4);

        for (int i = 0; i < Core.UI.rainOverlay.childCount; i++) {
            if (Core.UI.rainOverlay.GetChild(i).gameObject.activeInHierarchy == true) {
                Core.UI.rainOverlay.GetChild(i).gameObject.SendMessage("init");
            }
        }

    }

    void fadeOutOverlay() {
        if (Core.UI.rainOverlay != null) {
            tk2dSprite rainSprite = Core.UI.rainOverlay.Find("rain_overlay_def").GetComponent<tk2dSprite>();
            DG.Tweening.DOTween.To(() => rainSprite.color, x => rainSprite.color = x, new Color(1, 1, 1, 0), 4);
        }
        Invoke("deactivateOverlay", 4);
    }
    void deactivateOverlay() {
        if (Core.rain.Raining == false) {
            if (Core.UI.rainOverlay != null) {
                Destroy(Core.UI.rainOverlay.gameObject);
            }
        }
    }
    void deactivateClouds() {
        if (rainClouds != null && rainClouds.gameObject != null) {
            rainClouds.gameObject.SetActive(false);
        }
    }
    public void onNewDay() {
        if (Random.Range(0, 100) > 60) {
            rainToday = true;
        } else {
            rainToday = false;
        }

        if (Core.Controller.day == 1) {
            rainToday = false;
        }

        if (Random.Range(0, 100) > 50) {
            preRainLightning = true;
        } else {
            preRainLightning = false;
        }

        if (timeToStart + duration > 1440) {
            timeToStart = 0;
        }
    }

    public void setUpNextRain() {
        int timeMax = 600;
        int timeMin = 400;

        rainToday = false;

        timeToStart = Random.Range((Core.time + timeMin), (Core.time + timeMax));
        if (timeToStart > 1440) {
            timeToStart = Random.Range(0, timeMax);
        }

        preRainLightningTime = timeToStart - Random.Range(10, 30);
        duration = Random.Range(300, 400);
    }

    public void onUpdateTime() {
        if (Application.isPlaying) {
            if (Core.time == timeToStart) {
                if (Core.Player.whereAmI.inUndergroundLocation == false &&  rainToday == true) {
                    Raining = true;
                }
            }

            if (Core.time == preRainLightningTime) {
                if (Core.Player.whereAmI.inUndergroundLocation == false) {
                    if (preRainLightning == true && rainToday == true) {
                        Core.Lightning.strikeVeryFar();
                        Core.Lightning.striking = true;
                    }
                    if (rainToday == true) {
                        fadeInClouds();
                    }

                }
            }

            if (raining == true) {
                if (Core.Player.whereAmI.inUndergroundLocation == false) {
                    if (Core.time == lightningTime) {
                        Core.Lightning.strike();
                        lightningTime = (Core.time + Random.Range(10, 50)) % 1440;
                    }
                    if ((Core.time - timeToStart) > duration) {
                        Raining = false;
                    }
                }
            }
        }
    }

    public void startRain(bool force = false) {
        if (Application.isPlaying) {
            if(raining == false || force == true) {
                if (Core.Player.whereAmI.inUndergroundLocation == true) {
                    return;
                }
                if (rainClouds.gameObject.activeInHierarchy == false) {
                    fadeInClouds();
                }
                raining = true;
                timeToStart = Core.time;
                lightningTime = (timeToStart + Random.Range(10, 50)) % 1440;
                resumeRain();
    

            }
        }
    }

    public void resumeRain() {
        fadeInOverlay();
        StartCoroutine(spawnDroplets());
        if(rainAO == null) {
            rainAO = AudioController.Play("rain_heavy_outside");
            if (rainAO != null) {
                rainAO.FadeIn(10f);
            }
        }

    }

    public void stopRain() {
        if (Application.isPlaying) {
            if (raining == true) {
                raining = false;
                fadeOutOverlay();

                if (rainAO != null) {
                    rainAO.Stop(8);
                    rainAO = null;
                }

                setUpNextRain();
                fadeOutClouds();
            }
        }
    }

    IEnumerator spawnDroplets() {

        while(raining) {
            yield return new WaitForSeconds(spawnInterval);
            if(canSpawnDroplets) {
                Vector3 camPos = new Vector3(Core.CamMain.transform.position.x, 0, Core.CamMain.transform.position.z);
                for (int i = 0; i < spawnPoints.Count; i++) {
                    Vector3 dropPosition = spawnPoints[i] + new Vector3(Random.Range(-40, 40), 0, Random.Range(-40, 40)) + camPos;
                    if (Physics.Raycast(new Ray(dropPosition + new Vector3(0, 500, 0), new Vector3(0, -1, 0)), out hit, 1000, 1 << 23 | 1 << 1)) {
                        Ground _ground = hit.transform.GetComponent<Ground>();
                        if (_ground != null) {
                            if (_ground.isInside == true || _ground.groundType == GroundType.hole) {

                            } else {
                                // Delay rain drop
                                StartCoroutine(spawnDrop(dropPosition, Random.Range(0, spawnInterval)));
                            }

                        }
                    } else {
                        // Delay rain drop
                        StartCoroutine(spawnDrop(dropPosition, Random.Range(0, spawnInterval)));
                    }
                }
            }
        }


    }

    IEnumerator spawnDrop(Vector3 position, float time) {
        yield return new WaitForSeconds(time);

        Transform newDrop = PoolManager.Pools["FX"].prefabs["RainDrop"];

        PoolManager.Pools["FX"].Spawn(newDrop, position, Quaternion.Euler(90, Random.Range(-180, 180), 0));
    }

    public class SaveState {
        public bool raining;
        public bool rainToday;
        public float timeToStart;

        public bool preRainLightning;
        public float preRainLightningTime;
        public float duration;
        public float lightningTime;

        public SaveState() {
        }
        public SaveState(Rain rain) {
            raining = rain.raining;
            rainToday = rain.rainToday;
            timeToStart = rain.timeToStart;
            preRainLightning = rain.preRainLightning;
            preRainLightningTime = rain.preRainLightningTime;
            duration = rain.duration;
            lightningTime = rain.lightningTime;
        }

        public void loadValues(Rain rain) {
            rain.raining = raining;
            rain.rainToday = rainToday;
            rain.timeToStart = timeToStart;
            rain.preRainLightning = preRainLightning;
            rain.preRainLightningTime = preRainLightningTime;
            rain.duration = duration;
            rain.lightningTime = lightningTime;

            if (raining == true) {
                rain.fadeInClouds();
                rain.resumeRain();
            }

        }
    }
}
