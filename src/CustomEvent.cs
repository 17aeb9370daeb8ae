using UnityEngine;
using System.Collections.Generic;

public class CustomEvent : MonoBehaviour
{
    public RandomEvent theEvent;
    public int priority;
    public int frequency;

    public TimeAndDay lastTimeCheckedIfWantToFire;

	public bool started;
	public TimeAndDay timeStarted;
    public int length;

    public List<CustomEventCategory> categories = new List<CustomEventCategory>();

    public void fire(bool force = false)
    {
        if (Core.nightScenarios.logEvents)
            Debug.Log("+ Fire night event " + this.gameObject.name + " at " + Core.Controller.CurrentTime, gameObject);

        if (theEvent != null)
        {
            theEvent.fire(false, force);
        }
        // Recorded after the event fires; shouldEnd measures length from here.
        timeStarted = Core.Controller.CurrentTimeAndDay;

        for (int i = 0; i < categories.Count; i++)
        {
            Core.events.addCategory(categories[i].ToString());
        }


        // custom events that fire in scenarios will "save" the last fired one so that the scenario can run ends when asked
        if (Core.nightScenarios.currentScenario != null)
            Core.nightScenarios.currentScenario.currentEvent = this;

        started = true;
    }

    public bool requirementsMet()
    {
        // first check if this night event meets requirements to start

        // min time
        if (Core.Controller.day < minTimeToStart.day)
            return false;
        // The minimum time is compared with the negated difference against night time, so it
        // counts time elapsed since nightfall.
        if (-Core.Controller.currentTimeDifference((int)Core.Controller.nightTime) < minTimeToStart.time)
            return false;

        // max time, if min time is at 4000, and max time is 6000, even though it doesn't pass max time since time doesn't loop, '2000' will be used for the timecheck and will fail
        if (maxTimeToStart.day != 0 && Core.Controller.day > maxTimeToStart.day)
            return false;
        if (Core.Controller.currentTimeDifference(1440) < maxTimeToStart.time)
            return false;

        if (theEvent != null && theEvent.requirementsMet())
        {
            // Once the event has started today, it is offered again only if it allows multiple
            // starts per day.
            if (theEvent.startedToday == false || theEvent.multipleTimesPerDay == true)
            {
                return true;
            }
        }

        return false;
    }

    // checks to see if it's been long enough since last check (for example, check this event every 2 minutes)
    public bool frequencyMet()
    {
        // The differences are negative for past times, so at frequency 120 this is true once at
        // least 120 have passed since the last check.
        if (Core.Controller.currentTimeDifference(lastTimeCheckedIfWantToFire) <= -frequency)
            return true;
        return false;
    }

    public void setMe()
    {
        lastTimeCheckedIfWantToFire = Core.Controller.CurrentTimeAndDay;

        if (theEvent != null)
        {
            theEvent.startedToday = false;
        }
        started = false;
        // Both -1 mark that the event has not started.
        timeStarted = new TimeAndDay(-1, -1);
    }


    // basically, when the requirements are met, it's started, or call setMe, and call this periodically and regularly to see if it should end
    public bool shouldEnd()
    {
        // Does not look at started, so it should only be asked about an event that has fired.
        if (-Core.Controller.currentTimeDifference(timeStarted) > length)
        {
            return true;
        }
        return false;
    }


    // event times
    public TimeAndDay minTimeToStart;
    public TimeAndDay maxTimeToStart;
}
