/*
 * Carries surface settings such as ground type, damage, run restriction and a 0-to-1 slowdown
 * factor.
 */
using UnityEngine;
using System;

public class Ground : MonoBehaviour
{
	public GroundType groundType;
	public bool isIsland;
	public float damage;
	public bool cantRun;

	[Range(0.0f, 1.0f)]
	public float slowDownAmount = 1;

	public bool isInside = true;
	
	private void Start()
	{

	}
}
