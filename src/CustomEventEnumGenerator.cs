/*
 * Keeps an editable list of serializable event entries, each with a name, number, hidden flag,
 * length and start time; adding an entry stamps the current time and puts it in Core's active
 * event categories.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomEventEnumGenerator : MonoBehaviour
{
    public List<EventEnum> enums = new List<EventEnum>();


	void Start()
    {
	}


    [System.Serializable]
    public class EventEnum
    {
        public string name;
        public int number;
        public bool hidden;
        public TimeAndDay length;

        public TimeAndDay timeStarted;

        public EventEnum()
        {
        }

        public EventEnum(int _number)
        {
            number = _number;
            // 6 hours at night, max (even though hours aren't supposed to matter, because of current implementation of events)
            length = new TimeAndDay(360, 0);
        }

        /// <summary>
        /// Copies each field of the given entry into a new one, so addMe on the copy reassigns only
        /// the copy's timeStarted.
        /// </summary>
        public EventEnum(EventEnum _enum)
        {
            name = _enum.name;
            number = _enum.number;
            hidden = _enum.hidden;
            length = _enum.length;
            timeStarted = _enum.timeStarted;
        }

        public void addMe()
        {
            timeStarted = Core.Controller.CurrentTimeAndDay;
            Core.events.activeEventCategories.Add(this);
        }
    }
}
