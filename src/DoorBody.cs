/*
 * Links a door's physics body back to its Door, which getDoorScript follows.
 */
using UnityEngine;

public class DoorBody : MonoBehaviour {

	public Door door;
}
