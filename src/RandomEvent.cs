using UnityEngine;

/// <summary>
/// An event that Events fires at minute timeToStart of a day it wants to start, or that a
/// CustomEvent fires itself. fireWorldEvent fires the world event named by Value;
/// spawnNightWorm spawns a worm in the player's big location.
/// </summary>
[System.Serializable]
public class RandomEvent
{
	public Type type;
	public string Value;
	public int timeToStart;
	public bool wantToStartToday;
	public bool startedToday;
	public bool multipleTimesPerDay;
	public bool removeOnFire;

	public enum Type
	{
		fireWorldEvent = 0,
		spawnNightWorm = 100,
	}

	/// <summary>
	/// checkRequirements false is for callers that checked them already; force skips every check.
	/// Once started, the event fires again the same day only with multipleTimesPerDay.
	/// </summary>
	public void fire(bool checkRequirements, bool force = false)
	{
		if (!force && ((startedToday && !multipleTimesPerDay) || (checkRequirements && !requirementsMet())))
			return;

		startedToday = true;
		wantToStartToday = false;

		if (type == Type.fireWorldEvent)
			Core.events.fireWorldEvent(Value);
		if (type == Type.spawnNightWorm)
			Core.Player.whereAmI.bigLocation.spawnWorm();

		if (removeOnFire)
			Core.events.events.Remove(this);
	}

	public bool requirementsMet()
	{
		if (type == Type.spawnNightWorm)
			return Core.Player.whereAmI.bigLocation != null;
		return true;
	}

	/// <summary>
	/// Picks a start minute between now and dawn, e.g. from nightTime 1100 up to 359.
	/// </summary>
	public void randomizeStartTime()
	{
		int untilDawn = ((int)Core.Controller.dayTime - Core.Controller.CurrentTime + 1440) % 1440;
		timeToStart = (Core.Controller.CurrentTime + Random.Range(0, untilDawn)) % 1440;
		wantToStartToday = true;
	}
}
