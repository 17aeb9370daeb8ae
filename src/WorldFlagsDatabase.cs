/*
 * Holds the world flags and checks by exact name whether a flag is present.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldFlagsDatabase : MonoBehaviour {
	public List<Flags.Flag> worldFlags;

	public bool hasFlag(string name) {
		for (int i = 0; i < worldFlags.Count; i++) {
			if (worldFlags[i].name == name) {
				return true;
			}
		}
		return false;
	}
}
