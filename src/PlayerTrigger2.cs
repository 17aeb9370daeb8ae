/*
 * A trigger that follows the player each frame and tells characters on layer 11 that have no
 * baseLocation when they enter or leave it, once view culling is on and world generation has
 * finished.
 */
using UnityEngine;

// Resposible for when to activate enemies
public class PlayerTrigger2 : MonoBehaviour {
	Transform playerTransform;
	Transform _transform;

	// Use this for initialization
	void Start () {
		_transform = transform;
		playerTransform = Core.Player.transform;
	}

	void Update(){
		// Copies position only; rotation and scale are not copied.
		_transform.position = playerTransform.position;
	}

	void OnTriggerEnter(Collider other){
		if(Core.useViewCulling && Core.worldGenFinished()){
			if(other.gameObject.layer == 11){
				Character character = other.GetComponent<Character>();
				if(character != null && character.baseLocation == null){
					character.onEnterPlayerTrigger2();
				}
			}
		}
	}
	
	void OnTriggerExit(Collider other){
		if(Core.useViewCulling && Core.worldGenFinished()){
			if(other.gameObject.layer == 11){
				Character character = other.GetComponent<Character>();
				if(character != null && character.baseLocation == null){
					character.onExitPlayerTrigger2();
				}
			}
		}
	}
}
