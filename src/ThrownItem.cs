using UnityEngine;

/// <summary>
/// A thrown object. In flight it hurts the first character it hits (and explodes if it can); it
/// lands when it hits something or its body comes to rest, and then counts as on the ground.
/// </summary>
public class ThrownItem : MonoBehaviour
{
	public bool thrown;
	public bool onGround;
	public int damage;
	public Transform objectThatSpawnedMe;
	public bool fireOnCollideOnAnyCollision;

	void OnCollisionEnter (Collision collision)
	{
		onCollide (collision.collider, transform.position);
	}

	void Update ()
	{
		if (thrown && GetComponent<Rigidbody> ().IsSleeping ()) {
			land ();
		}
	}

	public void onCollide (Collider collider, Vector3 hitPoint)
	{
		if (!thrown || collider.transform == objectThatSpawnedMe) {
			return;
		}
		// Layer 11 is the characters' layer.
		if (collider.gameObject.layer == 11 && damage > 0) {
			collider.gameObject.getHit (damage, true);
		}
		land ();
		Explodes explodes = GetComponent<Explodes> ();
		if (explodes != null) {
			explodes.explode ();
		}
	}

	void land ()
	{
		thrown = false;
		onGround = true;
	}

	public class SaveState
	{
		public bool thrown;
		public bool onGround;

		public SaveState ()
		{
		}

		public SaveState (ThrownItem item)
		{
			thrown = item.thrown;
			onGround = item.onGround;
		}

		public void loadValues (ThrownItem item)
		{
			item.thrown = thrown;
			item.onGround = onGround;
		}
	}
}
