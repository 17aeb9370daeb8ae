/*
 * Inspector data for InventoryRandom: item entries and whether only one of them is spawned.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryRandomPreset : MonoBehaviour
{
	public List<PermittedItem> permittedItems;

	public List<InvItem> allowedItems;

	public bool spawnOnlyOneItem;

	private void Start()
	{
	}
}
