/*
 * Runs a fuel-powered source that switches a list of powered items on and off. turnOn subscribes
 * drainFuel to the controller's time update event, and turnOff or powerDown unsubscribe it, so
 * fuel drains only while the generator is on. Each drain tick can set low power, which dims lit
 * items, or reach zero, which calls powerDown. SaveState copies fuel, maxFuel and the power item
 * IDs out and back in.
 */
using UnityEngine;
using System.Collections.Generic;

public class Generator : MonoBehaviour
{

	public List<Item> powerItems;

	public float fuel;
	public float maxFuel;
	public float drainDuringNight;

	public bool isOn;
	public bool lowPower;
	public bool isSaw;
	public float powerArea;
	private Item item;
	private float defaultMaxFuel = 100.0f;

	/// <summary>
	/// Fuel lost per time tick: for example, defaultMaxFuel 100, drainDuringNight 2 and nightTime
	/// 1200 give 100 / 2 / 240, about 0.21.
	/// </summary>
	public float trueDrainAmount
	{
		get
		{
			return defaultMaxFuel / drainDuringNight / (1440.0f - Core.Controller.nightTime);
		}
	}
	private void Start()
	{
		item = GetComponent<Item>();
	}

	public void turnOn()
	{
		if (!isOn)
		{
			if (fuel > 0)
			{
				isOn = true;
				if (item != null)
				{
					item.isOn = true;
				}
				for (int i = 0; i < powerItems.Count; i++)
				{
					if (powerItems[i] != null)
					{
						powerItems[i].restorePower();
					}
				}
				// The isOn guard keeps drainFuel from being subscribed twice.
				Core.Controller.onUpdateTime += drainFuel;
			}
		}
	}

	public void turnOff()
	{
		if (isOn)
		{
			isOn = false;
			if (item != null)
			{
				item.isOn = false;
			}

			for (int i = 0; i < powerItems.Count; i++)
			{
				if (powerItems[i] != null)
				{
					powerItems[i].cutPower();
				}
			}
			Core.Controller.onUpdateTime -= drainFuel;
		}
	}

	void OnDestroy()
	{
		// Unsubscribes in case the generator is destroyed while still on.
		Core.Controller.onUpdateTime -= drainFuel;
	}

	public void powerDown()
	{
		if (isOn)
		{
			isOn = false;

			if (GetComponent<ItemSounds>())
			{
				GetComponent<ItemSounds>().playStop();
			}

			for (int i = 0; i < powerItems.Count; i++)
			{
				if (powerItems[i] != null)
				{
					powerItems[i].powerDown();
				}
			}
			tk2dSpriteAnimator animator = GetComponent<tk2dSpriteAnimator>();

			item.switchParticles(false);
			item.isOn = false;

			if (animator != null)
			{
				animator.Stop();
			}
			Core.Controller.onUpdateTime -= drainFuel;
			lowPower = false;
		}



	}

	public void addFuel(float addFuelAmount)
	{
		// The amount is truncated to an integer before adding, so 12.7 adds 12, and the result is
		// capped at maxFuel.
		fuel += (int)addFuelAmount;
		if (fuel > maxFuel)
		{
			fuel = maxFuel;
		}
		if (Core.Player.selectedObject != null && Core.Player.selectedObject == transform)
		{
			Core.UI.enemyHealthBar.show(gameObject);
		}
	}

	public void drainFuel()
	{
		if (isSaw)
		{
			return;
		}

		// The drain is scaled by the player's electricity modifier, and reaching zero powers
		// everything down.
		fuel -= trueDrainAmount * Core.Player.electricityModifier;
		checkIfOutOfFuel();
		if (Core.Player.selectedObject != null && Core.Player.selectedObject == transform)
		{
			Core.UI.enemyHealthBar.show(gameObject);
		}

		// Low power applies below a tenth of maxFuel, for example under 10 when maxFuel is 100,
		// and clears when fuel climbs back above it.
		if (fuel > 0)
		{
			if (fuel < maxFuel / 10.0f)
			{
				if (!lowPower)
				{
					setLowPower(true);
				}
			}
			else if (lowPower)
			{
				setLowPower(false);
			}
		}

	}
	
	public string getMouseText()
	{
		return Language.Get(item.name, "Objects");
	}

	public void checkIfOutOfFuel()
	{
		if (fuel <= 0)
		{
			fuel = 0;
			powerDown();
		}
	}

	public void setLowPower(bool destBool)
	{
		lowPower = destBool;
		for (int i = 0; i < powerItems.Count; i++)
		{
			if (powerItems[i] != null && powerItems[i].isOn && powerItems[i].isLight && powerItems[i].itemLight != null)
			{				
				powerItems[i].itemLight.setLowPower(destBool);
			}
		}
	}

	public class SaveState
	{
		public float fuel;
		public float maxFuel;
		public List<int> powerItemsIDs = new List<int>();
		
		public SaveState()
		{ }

		public SaveState(Generator generator)
		{
			this.fuel = generator.fuel;
			this.maxFuel = generator.maxFuel;

			powerItemsIDs = Helpers.getIDsFrom(generator.powerItems);
		}

		public void loadValues(Generator generator)
		{
			generator.fuel = this.fuel;
			generator.maxFuel = this.maxFuel;

			generator.powerItems = Helpers.getComponentsFromIDs<Item>(powerItemsIDs);
		}
	}
}
