/*
 * Sets the object's height once at start, from yPos or Core.getYpos, unless a game is loading. It
 * then removes this component, leaving the GameObject in place.
 */
using UnityEngine;

public class PositionOverride : MonoBehaviour {
	public float yPos;
	public PosType type;
	public bool randomize;
	
	void Start(){
		if(!Core.loadingGame){
			float level = 0;
			if(type == PosType.CenterOfTerrain && yPos != 0)
				level = yPos;
			else
				level = Core.getYpos(type, randomize);
			transform.position = new Vector3(transform.position.x, level, transform.position.z);
		}
		Destroy(this);
	}
}
