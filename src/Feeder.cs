/*
 * A buildable feeder that becomes usable at feeding time. When clicked, it ends the player's
 * hunger, restores full health and goes inactive. Player death and the start of the day also make
 * it inactive, and SaveState stores and restores both flags.
 */
using UnityEngine;


public class Feeder : MonoBehaviour
{
	public bool Active;
	public bool isEnabled;
	public GameObject disabledGO;
	public GameObject activeGO;


	void Start()
	{
		Core.Player.onPlayerDeathDelegate += makeInactive;
		Core.Controller.onDayStart += makeInactive;
		Core.Controller.onFeedStart += makeActive;
	}

	public void onClick()
	{
		if (Active)
		{
		    activate();
		}
		else
		{
	 		Core.Player.displayMessage(Language.Get("Playermsg_feederInactive", "UI"));
		}
	}

	public void enable()
	{
		isEnabled = true;

		disabledGO.SetActive(false);


		if (!Core.loadingGame)
		{
			// Outside loading, enabling it within 30 time units before nightTime, or at or before
			// dayTime, makes it usable at once instead of waiting for onFeedStart.
			if (Core.Controller.CurrentTime >= Core.Controller.nightTime - 30 || Core.Controller.CurrentTime <= Core.Controller.dayTime)
			{
                makeActive();
            }
		}

		Constructible _construct = GetComponent<Constructible>();
		if (_construct != null)
		{
			GameObject.Destroy(_construct);
		}
	}

	public void makeInactive()
	{
		Active = false;
		activeGO.SetActive(false);

	}

	public void makeActive()
	{
		// Until enable has run, feed-start events cannot light up an unbuilt feeder.
		if (isEnabled)
		{
			Active = true;
			activeGO.SetActive(true);
		}
	}

	public void activate()
	{
		Core.Player.endHunger(); 
		makeInactive();
		Core.Player.health = Core.Player.maxHealth;
		AudioController.Play("feeder_use");
	}

	public class SaveState
	{
		public bool Active;
		public bool isEnabled;

		public SaveState()
		{
		}

		public SaveState(Feeder _feeder)
		{
			Active = _feeder.Active;
			isEnabled = _feeder.isEnabled;

		}

		public void loadValues(Feeder _feeder)
		{
			// enable runs first so the later makeActive call passes its isEnabled check.
			if (isEnabled)
			{
				_feeder.enable();
			}
			if (Active)
			{
				_feeder.makeActive();
			}
		}
	}
}
