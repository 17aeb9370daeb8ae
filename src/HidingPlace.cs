/*
 * On start, spawns three child waypoints at random points on a circle of radius 100, then a child
 * character of characterType that is tied to this place and handed those waypoints.
 */
using UnityEngine;
using System.Collections.Generic;

public class HidingPlace : MonoBehaviour
{
	public CharacterType characterType;
	public List<Waypoint> waypoints = new List<Waypoint>();

	private void Start()
	{
		for (int i = 0; i < 3; i++)
		{
			Waypoint waypoint = Core.AddPrefab("Waypoints/Waypoint", Core.RandomOnUnitCircle3(100.0f, 0.0f, true), Quaternion.identity, gameObject).GetComponent<Waypoint>();
			waypoints.Add(waypoint);
		}

		Character character = Core.AddPrefab("Characters/" + characterType.ToString(), Core.RandomOnUnitCircle3(100, 0, true), Quaternion.Euler(90, 0, 0), gameObject).GetComponent<Character>();
		character.hidingPlace = gameObject;
		character.setWaypoints(waypoints);
		character.enableComponents(true);
	}
	
}
