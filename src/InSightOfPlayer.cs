using System;
using UnityEngine;

/// <summary>
/// Tells whether the player can see this object, checked five times a second. The delegates are
/// called when that changes; they are plain fields so owners can also call them directly.
/// </summary>
public class InSightOfPlayer : MonoBehaviour
{
	public bool inSightOfPlayer;
	public Action onInSightOfPlayer;
	public Action onOutOfSightOfPlayer;

	float lastCheck;

	void Update()
	{
		if (Time.time - lastCheck < 0.2f)
			return;
		lastCheck = Time.time;
		bool seen = Core.Player.isInSight(transform);
		if (seen == inSightOfPlayer)
			return;
		inSightOfPlayer = seen;
		if (seen)
		{
			if (onInSightOfPlayer != null)
				onInSightOfPlayer();
		}
		else if (onOutOfSightOfPlayer != null)
		{
			onOutOfSightOfPlayer();
		}
	}
}
