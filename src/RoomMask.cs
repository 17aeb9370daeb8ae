/*
 * Holds a public count of opened doors; Start does nothing.
 */
using UnityEngine;

public class RoomMask : MonoBehaviour {
    public int openedDoors;

	void Start () {
	
	}
}
