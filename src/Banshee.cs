using UnityEngine;

/// <summary>
/// Keeps the base Character startup unchanged.
/// </summary>
public class Banshee : Character
{

	// Use this for initialization
	override public void Start () 
	{
		base.Start();
	}
	
}
