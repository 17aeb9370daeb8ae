using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the behaviours that schedule their own methods ("routines") after a delay. A routine is
/// known by its method name, runs on scaled time, and is ticked in Update, so a subclass that
/// skips base.Update() pauses its routines.
/// </summary>
public class MonoBehaviourExt : MonoBehaviour
{
	class Routine
	{
		public Action action;
		public float minDelay;
		public float maxDelay;
		public bool repeat;
		public float timeLeft;
	}

	List<Routine> routines = new List<Routine>();

	public void startRoutine(Action action, float delay, bool repeat = false)
	{
		startRoutine(action, delay, delay, repeat);
	}

	/// <summary>
	/// The delay is picked between minDelay and maxDelay, again before each repeat.
	/// </summary>
	public void startRoutine(Action action, float minDelay, float maxDelay, bool repeat = false)
	{
		Routine routine = new Routine();
		routine.action = action;
		routine.minDelay = minDelay;
		routine.maxDelay = maxDelay;
		routine.repeat = repeat;
		routine.timeLeft = UnityEngine.Random.Range(minDelay, maxDelay);
		routines.Add(routine);
	}

	public void stopRoutine(Action action, bool all)
	{
		stopRoutine(action.Method.Name, all);
	}

	/// <summary>
	/// all stops every scheduled run of the method, otherwise only the first one.
	/// </summary>
	public void stopRoutine(string methodName, bool all)
	{
		for (int i = 0; i < routines.Count; i++)
		{
			if (routines[i].action.Method.Name == methodName)
			{
				routines.RemoveAt(i);
				i--;
				if (!all)
					return;
			}
		}
	}

	public bool isRoutineActive(string methodName)
	{
		for (int i = 0; i < routines.Count; i++)
		{
			if (routines[i].action.Method.Name == methodName)
				return true;
		}
		return false;
	}

	public void removeRoutines()
	{
		routines.Clear();
	}

	public virtual void Update()
	{
		// A routine may start or stop routines when it runs, so the list is walked as a copy and
		// each entry is checked to still be scheduled.
		Routine[] current = routines.ToArray();
		for (int i = 0; i < current.Length; i++)
		{
			Routine routine = current[i];
			if (!routines.Contains(routine))
				continue;
			routine.timeLeft -= Time.deltaTime;
			if (routine.timeLeft > 0f)
				continue;
			if (routine.repeat)
				routine.timeLeft = UnityEngine.Random.Range(routine.minDelay, routine.maxDelay);
			else
				routines.Remove(routine);
			routine.action();
		}
	}
}
