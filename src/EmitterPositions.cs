/*
 * Serializable container of named groups of 2D positions. InvItem.initialize fills typesDict from
 * the types list so a group can be found by its type string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EmitterPositions
{
	[Serializable]
	public class Type
	{
		public bool showMe;
		public string type;
		public List<Vector2> positions = new List<Vector2>();
	}

	public List<EmitterPositions.Type> types;
	public bool showMe;
	public Dictionary<string, EmitterPositions.Type> typesDict = new Dictionary<string, EmitterPositions.Type>();
}
