/*
 * Enables this collider and makes physics ignore contacts between it and destGO's collider.
 */
using UnityEngine;

public class IgnoreCollisions : MonoBehaviour
{
	public GameObject destGO;
	private void Awake()
	{
		GetComponent<Collider>().enabled = true;
		Physics.IgnoreCollision(GetComponent<Collider>(), destGO.GetComponent<Collider>());
	}
}
