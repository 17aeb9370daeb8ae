/*
 * Picks random world objects from a list, skipping once-only entries already used today until
 * resetObjects clears the daily flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomWorldObjects : MonoBehaviour {
    public List<RandomObject> objects = new List<RandomObject>();

    void Start() {

    }

	public RandomObject getUnspawnedObject() {
        List<RandomObject> unspawnedObjects = new List<RandomObject>();
        for (int i = 0; i < objects.Count; i++) {
            if (objects[i] != null) {
                // Entries that are not once-only are always eligible; having spawnedToday set on
                // them changes nothing.
                if ((objects[i].onlySpawnOnce == true && objects[i].spawnedToday == false) || objects[i].onlySpawnOnce == false) {
                    unspawnedObjects.Add(objects[i]);
                }
            }
        }
        // Returns null when no entry is eligible, such as with an empty list or every once-only
        // entry used.
        if(unspawnedObjects.Count > 0) {
            RandomObject randObj = unspawnedObjects[Random.Range(0, unspawnedObjects.Count)];
            randObj.spawnedToday = true;
            return randObj;
        }
        return null;
    }

    public void resetObjects() {
        for (int i = 0; i < objects.Count; i++) {
            if (objects[i] != null) {
                objects[i].spawnedToday = false;
            }
        }
    }

    [System.Serializable]
    public class RandomObject {
        public GameObject prefab;
        public float colliderRadius;
        public bool spawnedToday;
        public bool onlySpawnOnce;
    }
}
