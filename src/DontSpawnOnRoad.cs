/*
 * Marker component that only holds a reference to a main object.
 */
using UnityEngine;

public class DontSpawnOnRoad : MonoBehaviour {

	public GameObject mainObject;
}
