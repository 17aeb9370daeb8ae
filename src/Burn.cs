/*
 * Sets an object on fire. After a short random delay it attaches a flame effect chosen by what the
 * object is, starts damage ticks for doors and windows, clears nearby infections and fires the
 * onBurn trigger. Update later removes the component once burnTime has passed, which also ends
 * those ticks.
 */
using UnityEngine;
using System.Collections;

public class Burn : MonoBehaviour {
	public float burnTime = 10;
	public Transform burnObject;
	float timeStartedBurning;
	bool burning = false;
	public bool canBurnOthers = false;
	// Use this for initialization
	void Start () {
		Core.Controller.Invoke(()=>{
			// The callback runs after a delay, so the component may already be destroyed by then;
			// Unity's overloaded null check catches that.
			if (this == null) return;
			timeStartedBurning = Time.time;
			burning = true;
			CharBase charBase = GetComponent<CharBase>();
			if (charBase != null && charBase.alive){
				if (charBase.burnPrefab != null){
					burnObject = Core.AddPooledPrefab("FX", charBase.burnPrefab.name, transform.position, Quaternion.identity, transform);
				} else{
					burnObject = Core.AddPooledPrefab("FX", "fire_flamesV2_burningEnemy_01", transform.position, Quaternion.identity, transform);
				}
			}
			
			Item item = GetComponent<Item>();
			if (item != null){
				if (item.burnPrefab != null){
					burnObject = Core.AddPooledPrefab("FX", item.burnPrefab.name, transform.position, Quaternion.identity, transform);
				} else{
					burnObject = Core.AddPooledPrefab("FX", "fire_v1", transform.position, Quaternion.identity, transform);
				}	
			}
			
			Door door = Door.getDoorScript (transform);
			Window window = GetComponent<Window>();
			if (door != null || window != null){
				burnObject = Core.AddPooledPrefab("FX", "fire_v1", transform.position, Quaternion.identity, transform);
				StartCoroutine(waitToGetHit(5,1));
			}
			
			Infection infection = GetComponent<Infection>();
			if (infection != null){
				// Every collider found within 40 units on layer mask 2 that carries an Infection
				// is made to disappear.
				Collider[] hits = Physics.OverlapSphere(transform.position, 40 ,2);
				for (int i = hits.Length-1; i >= 0; i--){
					if (hits[i] != null){
						Infection hitInfection = hits[i].GetComponent<Infection>();
						if (hitInfection != null){
							hitInfection.disappear();
						}
					}
				}
			}
			
			Core.sendTriggerInfo(gameObject, EventTrigger.Type.onBurn);
		}, Random.Range(0f, 0.5f)); //random between 0 and 0.5s to space burning out objects
	}
	
	// Update is called once per frame
	void Update () {
		// The timer starts when the delayed callback runs. With burnTime 10 and a 0.4 s delay, the
		// burn ends about 10.4 s after Start.
		if (burning && Time.time - timeStartedBurning > burnTime){
			stop ();
		}
	}
	
	public void stop (){
		if (burnObject != null){
			Core.stopAllParticlesInChildren(burnObject);
		}
		// Only this component is destroyed, not the burning object, and the coroutines it started
		// stop with it.
		Destroy(this);
		return;
	}
	
	void OnTriggerEnter (Collider other){
		// Objects that already carry Burn are skipped; a flammable liquid touching the fire is
		// ignited.
		if (other.GetComponent<Burn>() == null){
			Liquid liquid = other.GetComponent<Liquid>();
			if (liquid != null && liquid.flammable){
				liquid.startBurning();
			}
		}
	}

	public IEnumerator waitToGetHit (float modifier, float interval){
		// Deals modifier damage every interval seconds, cast to int for doors and windows. It
		// stops early once a door is destroyed or a window is no longer barricaded.
		while(true){
			yield return new WaitForSeconds(interval);
			Player player = GetComponent<Player>();
			if (player != null){
				player.getHit (modifier);
			}
			Character character = GetComponent<Character>();
			if (character != null){
				character.getHit(modifier,null,false,false,false);
			}
			Door door = GetComponent<Door>();
			if (door != null){
				if (door.destroyed){
					break;
				}
				door.getHit((int)modifier,null,false, false);
			}
			Window window = GetComponent<Window>();
			if (window != null){
				if (!window.barricaded){
					break;
				}
				window.getHit((int)modifier,false);
			}
		}
	}
}
