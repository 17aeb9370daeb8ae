using UnityEngine;

/// <summary>
/// Marks the player as lit on entry. isInLight is never cleared here on exit.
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
		}
	}
}
