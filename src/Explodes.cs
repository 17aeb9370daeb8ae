using UnityEngine;

/// <summary>
/// Blows up once: everything within radius but the thrower takes the damage, and the object goes
/// back to its pool.
/// </summary>
public class Explodes : MonoBehaviour
{
	public Transform objectThatSpawnedMe;
	public int damage;
	public float radius = 100;
	public string explosionPrefab;
	public string explosionSound;

	public void explode ()
	{
		Collider[] colliders = Physics.OverlapSphere (transform.position, radius);
		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].transform != objectThatSpawnedMe && colliders [i].transform != transform) {
				colliders [i].gameObject.getHit (damage, true);
			}
		}
		if (!string.IsNullOrEmpty (explosionPrefab)) {
			Core.AddPooledPrefab ("FX", explosionPrefab, transform.position, Quaternion.Euler (90, 0, 0));
		}
		if (!string.IsNullOrEmpty (explosionSound)) {
			AudioController.Play (explosionSound, transform.position);
		}
		Core.RemovePooledPrefab (transform);
	}
}
