/*
 * A Character subclass whose Start only runs the base Character start-up.
 */
using UnityEngine;

public class Dog : Character
{
	public override void Start()
	{
		base.Start();
	}
}
