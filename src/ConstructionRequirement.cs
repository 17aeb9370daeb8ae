/*
 * One item cost of a construction, given as an amount and an item type. met is set once, at
 * creation, from the player's current inventory count.
 */
using UnityEngine;
using System;

[Serializable]
public class ConstructionRequirement
{
    public int amount;
    public float durabilityAmount;
    public UnityEngine.Object invItem;
    [HideInInspector]public string type;
    public bool met;
    public bool reclaim;

    public ConstructionRequirement(int Amount, string Type)
    {
        amount = Amount;
        type = Type;

        if (reclaim)
            met = true;
        else
        {
            if (Core.Inventory.haveItemAmountInPlayer(type) >= amount)
                met = true;
        }
    }
}
