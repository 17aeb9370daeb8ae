using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class GameEvents : MonoBehaviour
{
	public List <GameEvent> events = new List<GameEvent>();

	//can this be fired over and over
	public bool multipleFire; 
	
	//has this event fired already
	public bool fired;

	public bool destroyOnFire;

	public bool isWorldEvent;
	public bool dontRunIfInactive;
	public string worldEventType;

	public bool isTimedEvent;
	public bool wantToFire;
	public TimeAndDay timeToFire;
    
	void Start()
	{
		if (isWorldEvent)
		{
            Core.events.addWorldEvent(worldEventType, this);
		}
	}

	void OnDestroy()
	{
		if (isWorldEvent)
		{
			Core.events.removeWorldEvent(worldEventType);
		}
		if (Core.Controller != null)
			Core.Controller.onUpdateTime -= checkIfWantToFire;
	}

	/// <summary>
	/// Subscribed to onUpdateTime by fire; checks once per time update until the event has fired
	/// for good or its object is destroyed.
	/// </summary>
	public void checkIfWantToFire()
	{
		Debug.Log("check");

	    if (Core.Controller.isCurrentTime(timeToFire))
		{
			fire();
		}
	}

	public void fire()
	{
		if (!fired || multipleFire)
		{
			//send the trigger signal here so the build mode widget can light up
			Core.sendTriggerInfo(gameObject, EventTrigger.Type.onFireGameEvents, false);

			// The first fire of a timed event only arms it, so it is not fired yet; the later call
			// from checkIfWantToFire runs the events because wantToFire is already true.
			if (isTimedEvent && !wantToFire)
			{
				wantToFire = true;
				Core.Controller.onUpdateTime += checkIfWantToFire;
			}
			else
			{
				fired = true;
				// A timed event that fires once needs no more time checks.
				if (!multipleFire)
				{
					Core.Controller.onUpdateTime -= checkIfWantToFire;
				}
				float maxDelay = 0;
				
				for (int i = 0; i < events.Count; i++)
				{
					// Coroutines on this object stop if it is disabled; those on Core.Controller
					// keep running.
					if (dontRunIfInactive)
					{
						StartCoroutine(events[i].fire(gameObject));
					}
					else
					{						
				       Core.Controller.StartCoroutine(events[i].fire(gameObject));
					}

				    if (events[i].delay > maxDelay)
					{
						maxDelay = events[i].delay;
					}
				}
				
				if (destroyOnFire)
				{
					// Destruction waits one second past the longest delay so every delayed event
					// has started.
					Core.Controller.Invoke(()=>
					{
						// The object may already be gone when the invoke runs.
						if (this != null && gameObject != null)
					    {
					    	Destroy(gameObject);
						}
					}, maxDelay + 1, true);
				}
			}
		}
	}

	public void fireExit()
	{
		for (int i = 0; i < events.Count; i++)
		{
			events[i].fireExit();
		}
	}

	public void sortEvents()
	{
		List <GameEvent> tempEvents = events.OrderBy(x => x.delay).ToList();
		events.Clear();
		events = new List<GameEvent>(tempEvents);
	}

	public class SaveState
	{
		public bool fired;
		public List <GameEvent.SaveState> eventStates = new List<GameEvent.SaveState>();
		
		public SaveState()
		{

		}
		
		public SaveState(GameEvents gameEvents)
		{
			fired = gameEvents.fired;
			
			for (int i = 0; i < gameEvents.events.Count; i++)
			{
				eventStates.Add(new GameEvent.SaveState(gameEvents.events[i]));
			}
		}
		
		public void loadValues(GameEvents gameEvents)
		{
			gameEvents.fired = fired;
			
			for (int i = 0; i < eventStates.Count; i++)
			{
				// Extra saved states beyond the current event count are skipped with a log; states
				// are matched by index, so event order must not change between saves.
				if (i + 1 <= gameEvents.events.Count)
				{
					eventStates[i].loadValues(gameEvents.events[i]);
				}
				else
				{
					Debug.Log("out of events when loading " + gameEvents.name, gameEvents);
				}
			}
		}
	}
       
}
