/*
 * Serializable record pairing an identifier string with a collider center, radius and height.
 */
using System;
using UnityEngine;

[Serializable]
public class ColliderInfo
{
	public string identifier;
	
	public Vector3 center;
	
	public float radius;
	
	public float height;
}
