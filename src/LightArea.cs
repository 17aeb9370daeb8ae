using UnityEngine;

/// <summary>
/// Marks the player as lit on entry and clears it on exit.
/// </summary>
public class LightArea : MonoBehaviour {

	void OnTriggerEnter(Collider other) {
		Player player = other.GetComponent<Player>();
		if(player != null) {
			player.touchedByLight = true;
            player.isInLight = true;
		}
	}
	
	void OnTriggerExit(Collider other) {
		Player player = other.GetComponent<Player>();
		if(player != null) {
			player.touchedByLight = false;
			player.isInLight = false;
		}
	}
}
