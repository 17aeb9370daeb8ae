using System;
using UnityEngine;

/// <summary>
/// In-game timestamp made of a day count and a minute within that day, 1440 minutes per day.
/// </summary>
[System.Serializable]
public class TimeAndDay {

    public int day;
    public int time;

    public TimeAndDay(int _time, int _day) {

        day = _day;
        time = _time;
    }

    public void addMinutes(int _minutes) {
        time += _minutes;
        // Every whole day rolls over, so the minute stays within 0..1439: adding 1500 to 0 gives
        // day+1, minute 60.
        while (time >= 1440) {
            day += 1;
            time = time - 1440;
        }

        while (time < 0) {
            day -= 1;
            time = 1440 + time;
        }
    }

    /// <summary>
    /// Example: day 2, minute 30 gives 2*1440+30 = 2910.
    /// </summary>
    public int toMinutes() {

        return (day*1440) + time;
    }

    public String labelText () {
        return "Day " + day + ", Minute " + time;
    }
}
