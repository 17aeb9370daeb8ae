/*
 * Destroys its GameObject in Start; the trigger handler marks any ShadowCreature it touches as
 * dead.
 */
using UnityEngine;

public class LightMesh : MonoBehaviour {
	
	void Start () {
		Destroy(gameObject);
	}
	
	void OnTriggerEnter(Collider _collider) {
		ShadowCreature creature = _collider.GetComponent<ShadowCreature>();
		if(creature != null) {
			creature.dead = true;
			Debug.Log("killShadow", creature);
		}
	}
}
