/*
 * Shifts a list of transforms against the main camera's centre, scaled down by each object's own
 * divisor, to create a parallax effect. Setup is delayed. During random world generation the
 * component joins the world generator's queue until generation finishes. Otherwise it goes through
 * Core.Controller.Invoke. Until init has run, Update and OnEnable move nothing. SaveState keeps
 * the override transform as an ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class Parallax : MonoBehaviour {

    public Transform overrideTransform;

    public List<ParallaxObject> objs = new List<ParallaxObject>();

    private Transform _transform;
    private bool initialized = false;

    public float ease;

    public class SaveState {
        public int overridePosTransformID;

        public SaveState() {
        }

        public SaveState(Parallax _parallax) {
            if(_parallax.overrideTransform != null) {
                overridePosTransformID = Core.getIDFrom(_parallax.overrideTransform);
            }
        }

        public void loadValues(Parallax _parallax) {
            if(overridePosTransformID != -1) {
                _parallax.overrideTransform = Core.getTransformFromID(overridePosTransformID);
            }
        }
    }

    [System.Serializable]
    public class ParallaxObject {
        public Transform transform;
        public float ease;
        private float yPos;
        private float trueEase;

        public void init() {
            if(transform != null) {
                SpriteRandomizer randomizer = transform.GetComponent<SpriteRandomizer>();
                if(randomizer != null) {
                    randomizer.init();
                }
                // Each object's divisor is jittered by up to ten percent, so ease 20 gives a value
                // between 18 and 22.
                trueEase = ease + Random.Range(-ease / 10, ease / 10);
                // The height is captured once here, and positionMe keeps every later position at
                // this y.
                yPos = transform.position.y;
            }
        }

        public void positionMe(Vector3 pos,Vector3 posNoY) {
            // The camera's offset is divided by trueEase and subtracted. If the camera centre is
            // 10 units right of posNoY and trueEase is 5, the object sits 2 units left of pos.x.
            transform.position = new Vector3(pos.x, yPos, pos.z) - (Core.CamMain.center - posNoY) / trueEase;
        }
    }

    // Use this for initialization
    void Awake () {
        _transform = transform;
        if(Core.randomGeneration && !Core.loadingGame) {
            if(!Core.worldGenFinished()) {
                Core.WorldGenerator.parallaxesToInit.Add(this);
            }
            else {
                init();
            }
        }
        else {
            Core.Controller.Invoke(init, 1, true);
        }
    }

    public void init() {
        for(int i = 0; i < objs.Count; i++) {
            if(objs[i] != null) {
                objs[i].init();
            }
        }
        initialized = true;
    }

    public void positionObjs() {
        Vector3 pos = _transform.position;
        if(overrideTransform != null) {
            // With an override, positions are measured relative to the override transform instead
            // of in world space.
            pos = pos - overrideTransform.position;
        }
        Vector3 posNoY = new Vector3(pos.x, 0, pos.z);
        for(int i = 0; i < objs.Count; i++) {
            if(objs[i] != null) {
                objs[i].positionMe(pos,posNoY);
            }
        }
    }

    void OnEnable() {
        if(initialized) {
            positionObjs();
        }
    }

    // Update is called once per frame
    void Update () {
        if(initialized) {
            positionObjs();
        }
    }
}
