/*
 * Connects scene events to GameEvents. An EventTriggers component holds EventTrigger entries plus
 * shared requirements, and routes trigger contacts, sight polling, time updates and external calls
 * into fireEventTrigger or fireEventTriggerExit. Each entry then filters by its own type,
 * requirements, item name and fired flags inside its fire coroutine, which waits out its delay
 * before firing its GameEvents. The fired and firedExit flags limit an entry to one fire per
 * enter/exit pair, or to one fire ever without multipleFire. The SaveState classes store these
 * flags, replace object references with IDs and match entries back by list index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class EventTriggers : MonoBehaviour 
{
    /// <summary>
    /// When set, requirementsMet passes only if none of eventRequirements is met.
    /// </summary>
    public bool inverseRequirements;
	public List<EventTrigger> eventTriggers = new List<EventTrigger>();
	public List<EventTriggerRequirement> eventRequirements = new List<EventTriggerRequirement>();

	/// <summary>
	/// When false, the player's contacts are ignored, but matching items still fire.
	/// </summary>
	public bool reactsToPlayer = true;

	void Awake()
	{
		for (int i = 0; i < eventTriggers.Count; i++) {
			EventTrigger ET = eventTriggers [i];
			// Back-reference that fire uses to stop this component's sight coroutines.
			ET.thisEventTriggers = this;

			// checkForTime is hooked once, however many onTime triggers there are.
			if (ET.type == EventTrigger.Type.onTime) {
				Core.Controller.onUpdateTime -= checkForTime;
				Core.Controller.onUpdateTime += checkForTime;
			}
		}
	}

	void OnDestroy()
	{
		// Unhooks the time callback so the controller stops calling a destroyed component.
		if (Core.Controller != null)
			Core.Controller.onUpdateTime -= checkForTime;
	}

	void Start()
	{
		// onSpawned is not sent while a game is loading.
		if (!Core.loadingGame) {
			Core.sendTriggerInfo (gameObject, EventTrigger.Type.onSpawned);
		}
	}

	void checkForTime()
	{
		for (int i = 0; i < eventTriggers.Count; i++) {
			EventTrigger ET = eventTriggers [i];
			if (ET.type == EventTrigger.Type.onTime) {
				// Fires when the current time matches either the day-specific time or the daily
				// time of day and the shared requirements pass. The coroutine runs on the
				// controller, so the delay continues even if this object is deactivated.
				if ((Core.Controller.isCurrentTime (ET.timeAndDay) || Core.Controller.isCurrentTime (ET.timeOfDay)) && requirementsMet ()) {
					Core.Controller.StartCoroutine (ET.fire (EventTrigger.Type.onTime, ""));
				}
			}
		}
	}

	void OnEnable()
	{
		//circumstances where this is on, but not available to check for triggers
		for (int i = 0; i < eventTriggers.Count; i++) {
			EventTrigger ET = eventTriggers [i];
			if (ET.type == EventTrigger.Type.onInSightOfPlayer) {
				// The condition reduces to multipleFire or not yet fired. Coroutines start by name
				// so fire can stop them by the same name, and each qualifying entry starts one
				// more.
				if (ET.multipleFire || (!ET.multipleFire && !ET.fired)) {
					StartCoroutine ("checkIfInSightOfPlayer");
				}
			}
			if (ET.type == EventTrigger.Type.onOutOfSightOfPlayer) {
				if (ET.multipleFire || (!ET.multipleFire && !ET.fired)) {
					StartCoroutine ("checkIfOutOfSightOfPlayer");
				}
			}
		}
	}

	IEnumerator checkIfInSightOfPlayer()
	{
		while (true) {
			// Polls every 0.2 seconds; fireEventTrigger reaches every entry, but only entries of
			// type onInSightOfPlayer act.
			yield return new WaitForSeconds (0.2f);
			if (Core.Player.isInSight (this.transform)) {
				fireEventTrigger (EventTrigger.Type.onInSightOfPlayer);
			}
		}
	}
	IEnumerator checkIfOutOfSightOfPlayer()
	{
		while (true) {
			yield return new WaitForSeconds (0.2f);
			if (!Core.Player.isInSight (this.transform)) {
				fireEventTrigger (EventTrigger.Type.onOutOfSightOfPlayer);
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (reactsToPlayer) {
			if (other.gameObject == Core.Player.gameObject) {
				fireEventTrigger (EventTrigger.Type.area);
			}
		}

		//Item
		Item item = other.GetComponent<Item> ();
		// An item whose name equals an entry's reactsToItemType fires the area type for all
		// entries. itemThatTriggeredMe is set after StartCoroutine, yet before fire reads it,
		// because fire first yields on its delay.
		if (item) {
			for (int i = 0; i < eventTriggers.Count; i++) {
				if (eventTriggers [i].reactsToItemType != string.Empty) {
					if (item.name == eventTriggers [i].reactsToItemType) {
						fireEventTrigger (EventTrigger.Type.area);
						eventTriggers [i].itemThatTriggeredMe = item.transform;
					}
				}
			}
		}
	}
	void OnTriggerExit(Collider other)
	{
		if (reactsToPlayer) {
			if (other.gameObject == Core.Player.gameObject) {
				fireEventTriggerExit (EventTrigger.Type.area);
			}
		}

		//Item
		Item item = other.GetComponent<Item> ();
		if (item) {
			for (int i = 0; i < eventTriggers.Count; i++) {
				if (eventTriggers [i].reactsToItemType != string.Empty) {
					if (item.name == eventTriggers [i].reactsToItemType) {
						fireEventTriggerExit (EventTrigger.Type.area);
					}
				}
			}
		}
	}

    /// <summary>
    /// The shared requirements gate all entries, and each entry still checks its own type unless
    /// force is set, which bypasses only the type match. Value is the item name compared for take
    /// and place events.
    /// </summary>
    public void fireEventTrigger(EventTrigger.Type TriggerType , string Value="", bool force=false)
	{
	    if (requirementsMet())
	    {
            for (int i = 0; i < eventTriggers.Count; i++)
            {
                Core.Controller.StartCoroutine(eventTriggers[i].fire(TriggerType, Value, force));
            }
	    }
	}

	/// <summary>
	/// Exit calls skip the shared requirements and go straight to each entry's fireExit.
	/// </summary>
	public void fireEventTriggerExit(EventTrigger.Type TriggerType)
	{
		for (int i = 0; i < eventTriggers.Count; i++) {
            eventTriggers[i].fireExit(TriggerType);
		}
	}

    /// <summary>
    /// Returns true when there are no requirements, whatever inverseRequirements says. Example:
    /// with A met and B unmet, normal mode returns false at B and inverse mode returns false at A.
    /// </summary>
    bool requirementsMet()
    {
        for (int i = 0; i < eventRequirements.Count; i++)
        {
            if (!inverseRequirements)
            {
                if (!eventRequirements[i].requirementsMet())
                {
                    return false;
                }
            }
            else
            {
                if (eventRequirements[i].requirementsMet())
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// States are matched to the component's lists by index. Extra saved states are logged and
    /// skipped, and entries beyond the saved count keep their current values.
    /// </summary>
    public class SaveState
    {
        public List<EventTrigger.SaveState> triggerStates = new List<EventTrigger.SaveState>();
        public List<EventTriggerRequirement.SaveState> triggerRequirementStates = new List<EventTriggerRequirement.SaveState>();
		public SaveState() {}
		public SaveState(EventTriggers eventTriggers)
		{
			for (int i = 0; i < eventTriggers.eventTriggers.Count; i++) {
				this.triggerStates.Add (new EventTrigger.SaveState (eventTriggers.eventTriggers [i]));
			}
			for (int i = 0; i < eventTriggers.eventRequirements.Count; i++) {
				this.triggerRequirementStates.Add (new EventTriggerRequirement.SaveState (eventTriggers.eventRequirements [i]));
			}
		}

		public void loadValues(EventTriggers eventTriggers)
		{
			for (int i = 0; i < triggerStates.Count; i++) {
				if (triggerStates [i] != null) {
					if (i + 1 <= eventTriggers.eventTriggers.Count) {
						triggerStates [i].loadValues(eventTriggers.eventTriggers[i]);
					} else {
						Debug.Log ("out of triggers when loading " + eventTriggers.name , eventTriggers);
					}
				}
			}
            for (int i = 0; i < triggerRequirementStates.Count; i++)
            {
                if (triggerRequirementStates[i] != null)
                {
					if(i + 1 <= eventTriggers.eventRequirements.Count){
                        triggerRequirementStates[i].loadValues(eventTriggers.eventRequirements[i]);
					}
					else{
						Debug.Log("out of trigger requirements when loading " + eventTriggers.name , eventTriggers);
					}
                }
            }
		}
	}
}

[Serializable]
public class EventTrigger
{
	/// <summary>
	/// Blocks both fire and fireExit.
	/// </summary>
	public bool disabled;
	public Type type;
	public EventTriggers thisEventTriggers;
    public GameEvents gameEvents;
    public GameEvents gameEventsExit;
    public GameEvents gameEventsElse;
    /// <summary>
    /// Seconds that fire waits before checking anything.
    /// </summary>
    public float delay;
    public float warmupTime;
	public string reactsToItemType; //for onTakeItem, onPlaceItem
	public bool removeItemThatTriggeredMe;
	public Transform itemThatTriggeredMe;

	public bool multipleFire;
	public bool fired;
	public bool firedExit;

	public TimeAndDay timeAndDay = new TimeAndDay(-1,-1);
	public TimeOfDay timeOfDay = new TimeOfDay(Daytime.day,0);

	public List<EventTriggerRequirement> eventRequirements = new List<EventTriggerRequirement>();

	public enum Type
	{
        //Fire Events
        area = 1,
		onDeath = 100,
        onOpenContainer = 200,
		onTakeItem = 201,
		onPlaceItem = 202,
        onCloseContainer = 205,
        onOpenCloseDoor = 250,
        onTryToOpenLocked = 260,
		onGetAttacked = 300,
        onBurn = 310,
        onSpawned = 350,
		onActivate = 400,
        onTurnOn = 420,
        onTurnOff = 425,
		refreshWhenTurnedOn = 450,
        onInSightOfPlayer = 500,
        onOutOfSightOfPlayer = 501,
        onSelectObject = 600,
        onEnterDialogue = 700,
		onCloseDialogue = 800,
        onFireGameEvents = 810,
        onEnterLocation = 900,
        onExitLocation = 910,
		onTime = 1000,
	}

	public bool requirementsMet()
	{
		for (int i = 0; i < eventRequirements.Count; i++) {
			if (!eventRequirements [i].requirementsMet ()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The delay comes first; fired is then checked and set with no wait between, so of several
	/// events arriving during the delay only one fires a trigger that fires only once.
	/// </summary>
	public IEnumerator fire(Type TriggerType , string Value, bool force=false)
    {
        yield return new WaitForSeconds(delay);
        if ((!fired || multipleFire))
        {
            if (type == TriggerType || force)
            {
                if (!disabled && requirementsMet())
                {
                    if (TriggerType == Type.onTakeItem || TriggerType == Type.onPlaceItem)
                    {
                        // An empty reactsToItemType accepts any item; a mismatch ends the
                        // coroutine without setting fired.
                        if (reactsToItemType != string.Empty && reactsToItemType != Value)
                        {
                            yield break;
                        }
                    }
					
					// Clearing firedExit lets fireExit act again on the next exit.
					fired = true;
					firedExit = false;

                    if (gameEvents != null)
                    {
                        // An inactive GameEvents is not fired in place: a copy of its object is
                        // added at the origin and that copy fires.
                        if (!gameEvents.gameObject.activeInHierarchy)
                        {
							Debug.Log("ge not active when trying to fire " + gameEvents.name , gameEvents);
                            var addedGameEvents = Core.AddPrefab(gameEvents.gameObject, Vector3.zero, Quaternion.identity).GetComponent<GameEvents>();
							addedGameEvents.fire();
                        }
						else{
							gameEvents.fire();
						}

                        if (removeItemThatTriggeredMe && itemThatTriggeredMe != null)
                        {
                            Core.RemovePooledPrefab(itemThatTriggeredMe);
                        }
                        // A one-time sight trigger stops its polling coroutine once it has fired.
                        if (!multipleFire)
                        {
                            if (type == Type.onInSightOfPlayer)
                            {
                                thisEventTriggers.StopCoroutine("checkIfInSightOfPlayer");
                            }
                            if (type == Type.onOutOfSightOfPlayer)
                            {
                                thisEventTriggers.StopCoroutine("checkIfOutOfSightOfPlayer");
                            }
                        }
                    }
                }
            }
		}
	}
	/// <summary>
	/// Acts once until fire clears firedExit. For a multipleFire entry the exit also clears fired,
	/// so an area trigger fires again on the next enter. Without multipleFire, fired stays set and
	/// only the first enter and exit act.
	/// </summary>
	public void fireExit(Type TriggerType)
    {
	    if (!firedExit)
	    {
            if (type == TriggerType)
            {
                if (!disabled && requirementsMet())
                {
					firedExit = true;
					if(multipleFire){
						fired = false;
					}
                    if (gameEventsExit != null)
                    {
                        gameEventsExit.fire();
                    }
                }
	        }
        }
	}

    /// <summary>
    /// References are stored as IDs from Core.getIDFrom.
    /// </summary>
    public class SaveState
    {
        public bool disabled;
		public int thisEventTriggersID;
        public int gameEventsID;
        public int gameEventsExitID;
        public int itemThatTriggeredMeID;

		public bool fired;
		public bool firedExit;

        public List<EventTriggerRequirement.SaveState> triggerRequirementStates = new List<EventTriggerRequirement.SaveState>();

		public SaveState() {}
		public SaveState(EventTrigger eventTrigger)
		{
			this.disabled = eventTrigger.disabled;
			if (eventTrigger.thisEventTriggers != null) {
				this.thisEventTriggersID = Core.getIDFrom (eventTrigger.thisEventTriggers.gameObject);
			}
            if (eventTrigger.gameEvents != null)
            {
                this.gameEventsID = Core.getIDFrom(eventTrigger.gameEvents.gameObject);
            }
            if (eventTrigger.gameEventsExit != null)
            {
                this.gameEventsExitID = Core.getIDFrom(eventTrigger.gameEventsExit.gameObject);
            }
			this.itemThatTriggeredMeID = Core.getIDFrom(eventTrigger.itemThatTriggeredMe);

			this.fired = eventTrigger.fired;
			this.firedExit = eventTrigger.firedExit;

			for (int i = 0; i < eventTrigger.eventRequirements.Count; i++) {
				this.triggerRequirementStates.Add (new EventTriggerRequirement.SaveState (eventTrigger.eventRequirements [i]));
			}
		}

		public void loadValues(EventTrigger eventTrigger)
		{
			eventTrigger.disabled = disabled;
			// References already set in the scene are kept, and only missing ones are looked up
			// from the saved IDs; itemThatTriggeredMe is always replaced.
			if (eventTrigger.thisEventTriggers == null) {
				eventTrigger.thisEventTriggers = Helpers.getComponentFromID<EventTriggers> (thisEventTriggersID);
			}
            if (eventTrigger.gameEvents == null)
            {
                eventTrigger.gameEvents = Helpers.getComponentFromID<GameEvents>(gameEventsID);
            }
            if (eventTrigger.gameEventsExit == null)
            {
                eventTrigger.gameEventsExit = Helpers.getComponentFromID<GameEvents>(gameEventsExitID);
            }
			eventTrigger.itemThatTriggeredMe = Core.getTransformFromID (itemThatTriggeredMeID);

			eventTrigger.fired = fired;
			eventTrigger.firedExit = firedExit;
            for (int i = 0; i < triggerRequirementStates.Count; i++)
            {
                if (triggerRequirementStates[i] != null)
                {
                    if (i + 1 <= eventTrigger.eventRequirements.Count)
                    {
                        triggerRequirementStates[i].loadValues(eventTrigger.eventRequirements[i]);
                    }
                    else
                    {
                        Debug.Log("out of trigger requirements when loading eventTrigger");
                    }
                }
            }
		}
	}
}
