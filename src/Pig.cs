using UnityEngine;

/// <summary>
/// Keeps the base Character startup unchanged.
/// </summary>
public class Pig : Character {

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
	}
}
