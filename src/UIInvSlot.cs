/*
 * Holds one inventory slot's sprite, hotbar number and id. Its InvSlot is not serialized and can
 * only be set within the assembly.
 */
using System;
using UnityEngine;

public class UIInvSlot : MonoBehaviour
{
	public tk2dSprite sprite;

	[NonSerialized]
	private InvSlot Slot;

	public Transform UIHotbarNumber;

	public int id;

	public InvSlot slot
	{
		get
		{
			return Slot;
		}
		internal set
		{
			Slot = value;
		}
	}

	public void initialize()
	{
		sprite = GetComponent<tk2dSprite>();
	}
}
