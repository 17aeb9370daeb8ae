using UnityEngine;

/// <summary>
/// One condition of an event trigger or a location event: a world flag, an item the player
/// carries, or whether an object is active.
/// </summary>
[System.Serializable]
public class EventTriggerRequirement
{
	public Type type;
	public string Value;
	public int amount;
	public bool activeModifier = true;
	public GameObject targetGameObject;

	public enum Type
	{
		worldFlag = 0,
		item = 100,
		gameObjectActive = 200,
	}

	/// <summary>
	/// worldFlag: with amount 0 the flag must be set (activeModifier) or not set (activeModifier
	/// false), otherwise its amount must reach amount. item: the player carries at least amount
	/// (at least one) of type Value. gameObjectActive: targetGameObject is active, or with
	/// activeModifier false, inactive or gone.
	/// </summary>
	public bool requirementsMet()
	{
		if (type == Type.worldFlag)
		{
			if (amount != 0)
				return Core.flags.isFlagTrue(Value, amount);
			return Core.flags.isFlagTrue(Value, 0) == activeModifier;
		}
		if (type == Type.item)
			return Core.Inventory.haveItemAmountInPlayer(Value) >= Mathf.Max(amount, 1);
		if (type == Type.gameObjectActive)
			return (targetGameObject != null && targetGameObject.activeInHierarchy) == activeModifier;
		return false;
	}

	/// <summary>
	/// Keeps the object reference as a scene ID; the rest comes from serialization.
	/// </summary>
	public class SaveState
	{
		public int targetGameObjectID;

		public SaveState() {}

		public SaveState(EventTriggerRequirement requirement)
		{
			targetGameObjectID = Core.getIDFrom(requirement.targetGameObject);
		}

		public void loadValues(EventTriggerRequirement requirement)
		{
			if (requirement.targetGameObject == null)
				requirement.targetGameObject = Core.getGOFromID(targetGameObjectID);
		}
	}
}
