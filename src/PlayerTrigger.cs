/*
 * A view-culling trigger on the player: entering a Cullable collider activates its children, and
 * leaving it deactivates them. Colliders on layer 22 or 1 reveal their map element and make the
 * player enter or leave their Location. Nothing happens while a world generator exists and has not
 * finished.
 */
using UnityEngine;

public class PlayerTrigger : MonoBehaviour {
	
	void OnTriggerEnter(Collider other){
		if(Core.useViewCulling){
			if(Core.WorldGenerator != null && !Core.WorldGenerator.finished)
				return;

			if(other.CompareTag("Cullable"))
				Core.activateChildren(other.transform);
			if(other.gameObject.layer == 22 || other.gameObject.layer == 1){
				MapElement me = other.transform.GetComponent<MapElement>();
				if(me == null && other.transform.parent != null)
					me = other.transform.parent.GetComponent<MapElement>();
				// Locations are skipped here; only other map elements, found on the collider or
				// its parent, are shown.
				if(me != null && !me.GetComponent<Location>())
					Core.Map.showElement(me);

				Location loc = other.GetComponent<Location>();
				if(loc != null)
					loc.enter(false);
			}
		}
	}
	void OnTriggerExit(Collider other){
		if(Core.useViewCulling){
			if(Core.WorldGenerator != null && !Core.WorldGenerator.finished)
				return;

			if(other.gameObject.layer == 22){
				Location loc = other.GetComponent<Location>();
				if(loc != null){
					if(loc.GetComponent<Collider>() != null){
						bool inTrigger = false;
						// Leaving is skipped when the exited collider is still among the layer 22
						// colliders within 800 units of the player, or when that query finds none.
						Collider[] cols = Physics.OverlapSphere(Core.Player._transform.position, 800, 1 << 22);
						if(cols.Length == 0)
							inTrigger = true;
						else
							for(int i=0; i<cols.Length; i++)
								if(cols[i] == other)
									inTrigger = true;
						if(!inTrigger)
							loc.leave(false);
					}else{
						loc.leave(false);
					}
				}
			}

			if(other.CompareTag("Cullable"))
				Core.deactivateChildren(other.transform);
		}
	}
}
