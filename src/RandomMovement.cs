/*
 * Jitters an object around its starting position. Every refreshRate real seconds it picks a new
 * offset within ±maxMovement on each axis, optionally with a random yaw.
 */
using UnityEngine;
using System.Collections;

public class RandomMovement : MonoBehaviour {
    public Vector3 maxMovement;
    public float refreshRate;
    public bool randomizeRotation;

    Vector3 sourcePosition;
    Transform _transform;
    Vector3 movement;
    float lastTimeRefreshed;
    void Start() {
        _transform = transform;
        sourcePosition = _transform.position;
    }
    void Update() {
        // Uses realtimeSinceStartup, so the jitter keeps running when Time.timeScale changes.
        if(Time.realtimeSinceStartup - lastTimeRefreshed > refreshRate) {
            movement = new Vector3(Random.Range(-maxMovement.x, maxMovement.x), Random.Range(-maxMovement.y, maxMovement.y), Random.Range(-maxMovement.z, maxMovement.z));
            _transform.position = sourcePosition + movement;
            if (randomizeRotation == true) {
                _transform.rotation = Quaternion.Euler(_transform.eulerAngles.x, Core.getRandomHalfRotation(), _transform.eulerAngles.z);
            }
            lastTimeRefreshed = Time.realtimeSinceStartup;
        }
    }

    IEnumerator moveMe() {
        while (true) {

            yield return new WaitForSeconds(refreshRate);
        }
    }
}
