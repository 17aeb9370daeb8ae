using UnityEngine;

/// <summary>
/// While its Item is turned on (and powered), fires the object's refreshWhenTurnedOn event triggers
/// every interval seconds.
/// </summary>
public class ActionWhenTurnedOn : MonoBehaviour
{
	public bool turnedOn;
	public float interval = 1;
	float timer;

	void Update ()
	{
		if (!turnedOn) {
			return;
		}
		timer += Time.deltaTime;
		if (timer >= interval) {
			timer = 0;
			Core.sendTriggerInfo (gameObject, EventTrigger.Type.refreshWhenTurnedOn);
		}
	}

	public class SaveState
	{
		public bool turnedOn;
		public float timer;

		public SaveState ()
		{
		}

		public SaveState (ActionWhenTurnedOn a)
		{
			turnedOn = a.turnedOn;
			timer = a.timer;
		}

		public void loadValues (ActionWhenTurnedOn a)
		{
			a.turnedOn = turnedOn;
			a.timer = timer;
		}
	}
}
