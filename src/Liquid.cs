/*
 * startBurning spawns a pooled fire effect, activates the Trigger and starts a fire loop sound.
 * Through startRoutine it then spreads fire to nearby Liquid, adds Burn to Infection objects,
 * schedules stopBurning after 20 s and runs updateGraphBurn. stopBurning strips the sprite and
 * trigger, stops the particles, destroys the object 15 s later and resets the penalties on
 * affectedNodes.
 */
using UnityEngine;
using Pathfinding;
using System.Collections.Generic;

public partial class Liquid : MonoBehaviourExt {
	
	public bool flammable;
	public Object burnPrefab;
	protected Transform burnObject;
	public bool burning;
	
	List<GraphNode> affectedNodes;
	AudioObject burnAO;
	
	// Use this for initialization
	void Start () {
		affectedNodes = new List<GraphNode>();
	}
	
	public void startBurning() {
		
		// The burning flag turns repeat calls into no-ops, such as when fire spreads back from a
		// neighbour.
		if(!burning) {
			burning = true;
			
			burnObject = Core.AddPooledPrefab("FX", burnPrefab.name, transform.position, Quaternion.identity, transform);
			
			Trigger trigger = GetComponent<Trigger>();
			
			if(trigger != null) {
				trigger.active = true;
				trigger.checkCollisions();
			}

		    burnAO = AudioController.Play("fire_loop_01", transform);
			
			startRoutine(waitToBurnNeighbors, 0.05f, 0.15f);
			
			startRoutine(stopBurning, 20);
			
			startRoutine(updateGraphBurn, 0.1f, 1);
			
		}
		
	}
	
	void updateGraphStopBurn() {
		for(int i = 0; i < affectedNodes.Count; i ++) {
			affectedNodes[i].penalty = 1;
		}
		
		Destroy(this);
	}
	
	void waitToBurnNeighbors() {
		// The search radius is the capsule radius plus 5, so this assumes a CapsuleCollider on the
		// object.
		Collider[] colliders = Physics.OverlapSphere(transform.position, GetComponent<CapsuleCollider>().radius + 5);
		
		for(int i = colliders.Length-1; i >= 0; i --) {
			if(colliders[i] != null) {
				
				Liquid liquid = colliders[i].GetComponent<Liquid>();
				
				if(liquid != null) {
					liquid.startBurning();
				}
				
				Infection infection = colliders[i].GetComponent<Infection>();
				
				if(infection != null) {
					infection.gameObject.AddComponent<Burn>();
				}
				
			}
		}
	}
	
	void stopBurning() {
		burning = false;
		Destroy(GetComponent<tk2dSprite>());
		Destroy(GetComponent<Trigger>());
		Core.stopAllParticlesInChildren(burnObject);
		Destroy(gameObject, 15);
		
		startRoutine(updateGraphStopBurn, 0.1f, 1);
		
		if(burnAO != null)
			burnAO.Stop();
	}
}
