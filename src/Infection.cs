/*
 * Spreads an infection decal outward in generations. init registers it for saving and grid
 * culling, records the first origin and schedules waitToSpread, while spreadOnStart schedules it
 * sooner from Start. waitToSpread casts eight rays, and for each clear direction spawnInfection
 * creates a sibling with timesToSpread one lower, so spreading stops when the count reaches zero.
 * Animation events loop the appear clip and destroy the object after the fade clip.
 */
using UnityEngine;
using System.Collections;
using System;

public class Infection : MonoBehaviourExt
{
	public Vector3 infectionOrigin;

	public UnityEngine.Object infectionPrefab;

	public int timesToSpread = 0;
	public bool spreadOnStart = false;

	private int distance = 70;
	void Start()
	{
		GetComponentInChildren<tk2dSpriteAnimator>().AnimationCompleted += onAniFinish;

		if (spreadOnStart && timesToSpread > 0)
		{
			startRoutine(waitToSpread, UnityEngine.Random.Range(1.0f, 2.0f), false);
		}

	}

	void onAniFinish(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip.name == "infection_splat_01_appear")
		{
			animator.Play("infection_splat_01");
		}
		if (clip.name == "infection_splat_01_fade")
		{
			Destroy(gameObject);
		}
	}

	public void disappear()
	{
		GetComponentInChildren<tk2dSpriteAnimator>().Play("infection_splat_01_fade");
	}

	public void init()
	{
		Core.addToSaveable(gameObject, true);
		Core.WorldGrid.registerToNode(gameObject, WorldGrid.Cullable.Type.normal);
		// Children inherit their origin, so only the first decal sets it from its own position.
		if (infectionOrigin == Vector3.zero)
		{

			infectionOrigin = transform.position;
		}

		if (timesToSpread > 0)
		{
			startRoutine(waitToSpread, UnityEngine.Random.Range(25.0f, 30.0f), false);
		};
	}

	private bool canSpawn(RaycastHit[] hits)
	{
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider.gameObject.layer == 15)
			{
				return false;
			}
			if (hits[i].collider.GetComponent<Infection>())
			{
				return false;
			}

			if (hits[i].collider.GetComponent<Window>())
			{
				return false;
			}

		}
		return true;
	}

	private void waitToSpread()
	{
		for (int i = 0; i < 8; i++)
		{
			Vector3 startPosition = new Vector3(transform.position.x, Core.getYpos(PosType.normal), transform.position.z); // fires off normal but spawns on decal1
			// Directions step by 45 degrees around the Y axis, 70 units out, and any raycast hit
			// within that range skips the direction.
			Vector3 position = transform.position + (Quaternion.Euler(0, i * 45, 0) * transform.up) * distance;
			RaycastHit[] hits = Physics.RaycastAll(new Ray(startPosition, Quaternion.Euler(0, i * 45, 0) * transform.up), distance, 51202);
			if (hits.Length == 0)
			{
				StartCoroutine(spawnInfection(position));
			}
		}
	}


	private IEnumerator spawnInfection(Vector3 position)
	{
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
		if (infectionPrefab != null && transform.parent != null)
		{
			// An existing infection within radius 10 of the target cancels this spawn, which keeps
			// decals from stacking.
			Collider[] colliders = Physics.OverlapSphere(Core.getYPos(position, PosType.decal1), 10, 2);
			for (int i = 0; i < colliders.Length; i++)
			{
				Infection _infection = colliders[i].GetComponent<Infection>();
				if (_infection != null)
				{
					yield break;
				}
			}
			Infection nextInfection = Core.AddPrefab(infectionPrefab, Core.getYPos(position, PosType.decal1), Quaternion.Euler(90, 0, 0), transform.parent.gameObject, true).GetComponent<Infection>();
			nextInfection.infectionOrigin = this.infectionOrigin;
			nextInfection.spreadOnStart = false;
			// Example: a decal with timesToSpread 3 spawns children with 2, then 1, then 0, and
			// those last ones do not spread further.
			nextInfection.timesToSpread = this.timesToSpread - 1;
			nextInfection.init();
		}
	}
}
