using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short-lived pooled trigger of a melee strike. Whatever enters it during its life is hit once:
/// characters take damage, doors and windows take barricadeDamage. The attacker is never hit.
/// </summary>
public class MeleeSensor : MonoBehaviour
{
	public enum MeleeSensorType
	{
		character,
	}

	public MeleeSensorType type;
	public Transform attackerTransform;
	public int damage;
	public int barricadeDamage;
	public float longevity = 0.1f;

	List<GameObject> hitObjects = new List<GameObject>();

	void OnSpawned()
	{
		hitObjects.Clear();
		StartCoroutine(waitForDespawn());
	}

	IEnumerator waitForDespawn()
	{
		yield return new WaitForSeconds(longevity);
		Core.RemovePooledPrefab(transform);
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.transform == attackerTransform || hitObjects.Contains(other.gameObject))
			return;
		hitObjects.Add(other.gameObject);
		CharBase charBase = other.GetComponent<CharBase>();
		if (charBase != null)
		{
			if (charBase.alive)
				charBase.getHit(damage, attackerTransform, false, false, true);
			return;
		}
		Door door = Door.getDoorScript(other.transform);
		if (door != null)
			door.getHit(barricadeDamage, attackerTransform);
		Window window = other.GetComponent<Window>();
		if (window != null)
			window.getHit(barricadeDamage, true);
	}
}
