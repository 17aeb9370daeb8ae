using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A trap or hazard. While active, a living character touching it takes damage and effects; unless
/// multipleFire is set it then switches to its triggered state (inactive, triggeredSprite and
/// triggeredName).
/// </summary>
public class Trigger : MonoBehaviour
{
	public bool active = true;
	public bool multipleFire;
	public int damage;
	public List<InvItemEffect> effects = new List<InvItemEffect> ();
	public string fireSound;
	public bool canDisarm;
	public bool triggerOnDisarmAttempt;
	public bool staysAfterDisarming;
	public string triggeredName = string.Empty;
	public string triggeredSprite;

	void OnTriggerEnter (Collider other)
	{
		checkCollision (other);
	}

	/// <summary>
	/// Checks everything already inside, for a trigger that has just become active.
	/// </summary>
	public void checkCollisions ()
	{
		Collider own = GetComponent<Collider> ();
		Collider[] colliders = Physics.OverlapSphere (transform.position, own.bounds.extents.x);
		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i] != own) {
				checkCollision (colliders [i]);
			}
		}
	}

	public void checkCollision (Collider other)
	{
		CharBase charBase = other.GetComponent<CharBase> ();
		if (!active || charBase == null || !charBase.alive) {
			return;
		}
		if (damage > 0) {
			other.gameObject.getHit (damage, true);
		}
		for (int i = 0; i < effects.Count; i++) {
			charBase.effects.activate (effects [i]);
		}
		if (!string.IsNullOrEmpty (fireSound)) {
			AudioController.Play (fireSound, transform.position);
		}
		Item item = GetComponent<Item> ();
		if (item != null) {
			item.onTriggerFire ();
		}
		if (!multipleFire) {
			switchToTriggered ();
		}
	}

	public void switchToTriggered ()
	{
		active = false;
		if (!string.IsNullOrEmpty (triggeredSprite)) {
			GetComponentInChildren<tk2dSprite> ().SetSprite (triggeredSprite);
		}
		Item item = GetComponent<Item> ();
		if (item != null) {
			item.refreshName ();
		}
	}

	public class SaveState
	{
		public bool active;

		public SaveState ()
		{
		}

		public SaveState (Trigger trigger)
		{
			active = trigger.active;
		}

		public void loadValues (Trigger trigger)
		{
			if (active) {
				trigger.active = true;
			} else {
				trigger.switchToTriggered ();
			}
		}
	}
}
