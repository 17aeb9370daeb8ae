/*
 * A component whose only member is an empty Start.
 */
using UnityEngine;

public class InventoryItemPreset : MonoBehaviour
{
	private void Start()
	{
	}
}
