/*
 * Each physics step while active, this casts a ray along the object's up axis across its collider
 * height. A hit on anything but ignoreCollisionsWith goes to a ThrownItem or Bullet on the same
 * object, or else the object goes back to the pool.
 */
using UnityEngine;


public class FastProjectile : MonoBehaviour
{
	public bool active;
	public Collider ignoreCollisionsWith;
	Transform _transform;
	RaycastHit hitInfo;
	float distance;

	void Awake()
	{
		_transform = transform;


		distance =  GetComponent<Collider>().bounds.extents.y * 2;
	}

	void FixedUpdate()
	{
		// The ray starts half the height behind the position and runs the full height. For
		// example, extents.y of 0.5 gives a 1-unit ray centred on the object.
		if (active && Physics.Raycast(_transform.position - _transform.up * distance/2, _transform.up, out hitInfo, distance, 16812033))
		{
			if (hitInfo.collider != ignoreCollisionsWith)
			{
				onCollide(hitInfo);
			}
	
			
		}
	}

	void onCollide(RaycastHit hitInfo)
	{
		ThrownItem _thrownItem = GetComponent<ThrownItem>();
		if (_thrownItem != null)
		{
			if (_thrownItem.fireOnCollideOnAnyCollision)
			{
				_thrownItem.onCollide(hitInfo.collider, hitInfo.point);
			}
		}
		else
		{
			Bullet _bullet = GetComponent<Bullet>();
			if (_bullet != null)
			{
				_bullet.onCollide(hitInfo.collider, hitInfo.point);
			}
			else
			{
				Core.RemovePooledPrefab(transform);
			}
		}

		
		
	}
}
