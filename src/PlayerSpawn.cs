/*
 * Registers a random respawn point with the world generator once, and only during random
 * generation.
 */
using UnityEngine;

public class PlayerSpawn : MonoBehaviour {
	public bool firstPlay;
	public bool isRandomRespawn;

	void Start(){
		if(isRandomRespawn){
			if(Core.randomGeneration && !Core.WorldGenerator.playerRespawnPoints.Contains(this)){
				Core.WorldGenerator.playerRespawnPoints.Add(this);
			}
		}
	}
}
