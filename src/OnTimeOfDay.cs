using UnityEngine;

/// <summary>
/// With destroy set, destroys its object when the clock reaches timeOfDay.
/// </summary>
public class OnTimeOfDay : MonoBehaviour
{
	public bool destroy;
	public TimeOfDay timeOfDay = new TimeOfDay(Daytime.none, 0);

	// Start, not Awake, because the fields are set right after AddComponent.
	void Start()
	{
		Core.Controller.onUpdateTime += checkTime;
	}

	void OnDestroy()
	{
		if (Core.Controller != null)
			Core.Controller.onUpdateTime -= checkTime;
	}

	void checkTime()
	{
		if (destroy && Core.Controller.isCurrentTime(timeOfDay))
			Destroy(gameObject);
	}
}
