/*
 * Serializable pair of a Daytime value and an integer offset, both set through the constructor.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TimeOfDay {
    public Daytime daytime;
    public int offset;

    public TimeOfDay(Daytime _daytime, int _offset) {
        daytime = _daytime;
        offset = _offset;
    }

    public static int timeDifference(TimeOfDay time1, TimeOfDay time2) {

        return 0;
    }
}
