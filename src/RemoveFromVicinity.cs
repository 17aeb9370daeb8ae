/*
 * On start, passes its position and collider to Core.removeFromVicinity.
 */
using UnityEngine;

public class RemoveFromVicinity : MonoBehaviour {
    public Transform actualTransform;

    void Start() {
        Core.removeFromVicinity(transform.position, GetComponent<Collider>());
    }
    void checkIfCollidesWithLocation() {
    }
}
