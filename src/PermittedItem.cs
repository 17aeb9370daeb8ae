/*
 * Describes one item that may spawn: an amount range, a chance from 0 to 1 and a forced count; the
 * copy constructor duplicates every field.
 */
using UnityEngine;

[System.Serializable]
public class PermittedItem
{
	public InvItem type;
	public int amountMin;
	public int amountMax;
	[Range(0f, 1f)]
	public float chance;
	public int mustSpawnAmount;
	
	public bool isRecipe = false;
	
	public PermittedItem()
	{
	}
	
	public PermittedItem( PermittedItem source )
	{
		type= source.type;
		amountMin= source.amountMin;
		amountMax = source.amountMax;
		chance = source.chance;
		mustSpawnAmount = source.mustSpawnAmount;
		isRecipe = source.isRecipe;
	}
}
