using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// World events and timed random events. GameEvents marked isWorldEvent register here under
/// their name; every clock minute the random events whose start minute has come are fired.
/// </summary>
public class Events : MonoBehaviour
{
	public List<RandomEvent> events = new List<RandomEvent>();
	public List<CustomEventEnumGenerator.EventEnum> activeEventCategories = new List<CustomEventEnumGenerator.EventEnum>();
	public CustomEventEnumGenerator categories;

	Dictionary<string, GameEvents> worldEvents = new Dictionary<string, GameEvents>();

	/// <summary>
	/// Hooks the event checks to the clock; calling it again does not hook them twice.
	/// </summary>
	public void initialize()
	{
		Core.Controller.onUpdateTime -= checkEvents;
		Core.Controller.onUpdateTime += checkEvents;
		Core.Controller.onNewDay -= onNewDay;
		Core.Controller.onNewDay += onNewDay;
	}

	void checkEvents()
	{
		// Backwards, because an event with removeOnFire leaves the list when it fires.
		for (int i = events.Count - 1; i >= 0; i--)
		{
			if (events[i].wantToStartToday && events[i].timeToStart == Core.Controller.CurrentTime)
				events[i].fire(true);
		}
	}

	void onNewDay()
	{
		for (int i = 0; i < events.Count; i++)
			events[i].startedToday = false;
	}

	/// <summary>
	/// Finds an event by its type name, e.g. "spawnNightWorm"; null if there is none.
	/// </summary>
	public RandomEvent getEvent(string type)
	{
		return events.Find(e => e.type.ToString() == type);
	}

	public void addWorldEvent(string name, GameEvents gameEvents)
	{
		worldEvents[name] = gameEvents;
	}

	public void removeWorldEvent(string name)
	{
		worldEvents.Remove(name);
	}

	public void fireWorldEvent(string name)
	{
		GameEvents gameEvents;
		if (worldEvents.TryGetValue(name, out gameEvents) && gameEvents != null)
			gameEvents.fire();
		else
			Debug.Log("World event " + name + " not found");
	}

	/// <summary>
	/// Marks a category active from now; an already active one is restamped. The category comes
	/// from the generator's list when it is there.
	/// </summary>
	public void addCategory(string name)
	{
		for (int i = 0; i < activeEventCategories.Count; i++)
		{
			if (activeEventCategories[i].name == name)
			{
				activeEventCategories[i].timeStarted = Core.Controller.CurrentTimeAndDay;
				return;
			}
		}
		CustomEventEnumGenerator.EventEnum category = categories != null ? categories.enums.Find(e => e.name == name) : null;
		if (category == null)
		{
			category = new CustomEventEnumGenerator.EventEnum(0);
			category.name = name;
		}
		category.addMe();
	}

	public class SaveState
	{
		public List<RandomEvent> events = new List<RandomEvent>();
		public List<CustomEventEnumGenerator.EventEnum> activeEventCategories = new List<CustomEventEnumGenerator.EventEnum>();

		public SaveState() {}

		public SaveState(Events ev)
		{
			events = new List<RandomEvent>(ev.events);
			for (int i = 0; i < ev.activeEventCategories.Count; i++)
				activeEventCategories.Add(new CustomEventEnumGenerator.EventEnum(ev.activeEventCategories[i]));
		}

		public void loadValues(Events ev)
		{
			ev.events = events;
			ev.activeEventCategories = activeEventCategories;
		}
	}
}
