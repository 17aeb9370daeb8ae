/*
 * Indexes GridObjectPreset prefabs from the GridObjectPresets resources folder by prefab name, and
 * populateDict must run before getPreset finds anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridObjectsDatabase : MonoBehaviour
{
	public Dictionary<string, GridObjectPreset> presetDict = new Dictionary<string, GridObjectPreset>();

	void Start()
	{
	}

	public void populateDict()
	{
		presetDict.Clear();
		Object[] objects = Resources.LoadAll("GridObjectPresets", typeof(GameObject));
		for (int i = 0; i < objects.Length; i++)
		{
			GameObject gObject = objects[i] as GameObject;
			if (gObject != null)
			{
				GridObjectPreset preset = gObject.GetComponent<GridObjectPreset>();
				if (preset != null)
				{
					// Dictionary.Add throws if two prefabs share a name.
					presetDict.Add(gObject.name, preset);
				}
			}
		}
	}

	public GridObjectPreset getPreset(string name)
	{
		// Outside play mode, lookups always return null.
		if (!Application.isPlaying)
		{
			return null;
		}

		if (presetDict.ContainsKey(name))
		{
			return presetDict[name];
		}
		return null;
	}
}
