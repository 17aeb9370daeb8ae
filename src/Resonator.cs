/*
 * Subscribes to night start. waitToSpawnWorm adds a NightWorm near the object after a random 30 to
 * 199 seconds.
 */
using UnityEngine;
using System.Collections;

public class Resonator : MonoBehaviour {

    void Start() {
        Core.Controller.onNightStart += onNightStart;
    }

    void onNightStart() {
    }

    IEnumerator waitToSpawnWorm() {
        yield return new WaitForSeconds(Random.Range(30, 200));
        Core.AddPrefab("NightWorm", Core.randomPosAround(transform.position, 0f, 100), Quaternion.Euler(90, 0, 0));
    }
}
