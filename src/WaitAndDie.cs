using UnityEngine;

/// <summary>
/// Removes its object longevity seconds after it appears or after waitForDeath. On a speech bubble
/// with several texts the next text is shown instead; the bubble ends after the last one.
/// </summary>
public class WaitAndDie : MonoBehaviour
{
	public float longevity;

	float startTime;
	CharacterMessage message;

	void Awake()
	{
		message = GetComponent<CharacterMessage>();
	}

	void OnEnable()
	{
		waitForDeath();
	}

	/// <summary>
	/// Restarts the countdown.
	/// </summary>
	public void waitForDeath()
	{
		startTime = now();
	}

	void Update()
	{
		if (now() - startTime <= longevity)
			return;
		if (message != null && message.texts != null && message.texts.Count > 0)
		{
			message.showNextText();
		}
		else
		{
			onDeath();
		}
	}

	public void onDeath()
	{
		Core.RemovePooledPrefab(transform);
	}

	// A bubble that runs while the game is paused counts real time.
	float now()
	{
		return message != null && message.timeScaleIndependent ? Time.realtimeSinceStartup : Time.time;
	}
}
