/*
 * A serializable item modifier pairing a type with a float strength and a named strength level,
 * with explicit integer enum values.
 */
using System;
using UnityEngine;

[Serializable]
public class InvItemModifier
{
	public enum Type
	{
		damage = 0,
		staminaDrain = 100,
		durability = 300,
	}

	public enum Strength
	{
		plusHigh = 0,
		plusMedium = 100,
		plusLow = 200,
		minusLow = 300,
		minusMedium = 400,
		minusHigh = 500,
	}

	public float strength;
	public InvItemModifier.Type type;
	public bool isAttachment;
	public InvItemModifier.Strength strengthType;
}
