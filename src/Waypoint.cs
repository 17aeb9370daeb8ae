using UnityEngine;

/// <summary>
/// A point creatures walk to. An empty type marks a patrol point; typed ones are looked up by
/// events. inside marks points within a building.
/// </summary>
public class Waypoint : MonoBehaviour
{
	public class SaveState
	{
		public string type;
		public float size;
		public bool inside;

		public SaveState()
		{
		}

		public SaveState(Waypoint waypoint)
		{
			type = waypoint.type;
			size = waypoint.size;
			inside = waypoint.inside;
		}

		public void loadValues(Waypoint waypoint)
		{
			waypoint.type = type;
			waypoint.size = size;
			waypoint.inside = inside;
		}
	}

	public string type;
	public float size = 1;
	public bool inside;
}
