/*
 * Marks a road tile, and its child map element, as not to initialize while a saved game is
 * loading.
 */
using UnityEngine;

public class RoadTile : MonoBehaviour {
	public string type;

	public bool dontInitialize;

	void Awake() {
		if (Core.loadingGame) {
			dontInitialize = true;
		}
		if (dontInitialize) {
			var mapElement = GetComponentInChildren<MapElement>();
			if (mapElement != null) {
				mapElement.dontInitialize = true;		
			}
		}
	}

}
