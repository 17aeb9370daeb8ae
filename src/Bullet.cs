/*
 * A pooled projectile: it returns itself to the pool after longevity seconds. When onCollide is
 * called, on layers 0 or 15 it spawns an impact effect and returns to the pool, and on layer 11 it
 * damages a living CharBase.
 */
using UnityEngine;
using System.Collections;

public class Bullet:MonoBehaviour{
	public Transform objectThatSpawnedMe;
	public int damage;
	CharBase charBase;
	public float longevity = 1;

	void OnSpawned (){
		StartCoroutine(waitForDeath());
	}

	IEnumerator waitForDeath (){
		yield return new WaitForSeconds(longevity);
		PathologicalGames.PoolManager.Pools["FX"].Despawn(transform);
	}
	
	public void onCollide(Collider collider, Vector3 hitPoint){
		if (collider.gameObject.layer == 0 || collider.gameObject.layer == 15){
			float angle = transform.eulerAngles.y;
			Core.AddPooledPrefab("FX", "bullet_hit_1", hitPoint, Quaternion.Euler(90,angle,0));
			Core.RemovePooledPrefab(transform);
		}
		
		if (collider.gameObject.layer == 11){
			charBase = collider.GetComponent<CharBase>();
			// The CharBase may sit on the collider's parent. A bullet that hits no CharBase, or a
			// dead one, stays in flight until its timer runs out.
			if (!charBase && collider.transform.parent != null){
				charBase = collider.transform.parent.GetComponent<CharBase>();
			}
			
			if (charBase != null && charBase.alive){
				charBase.getHit(damage, objectThatSpawnedMe, false, false,true,true);
				PathologicalGames.PoolManager.Pools["FX"].Spawn(PathologicalGames.PoolManager.Pools["FX"].prefabs["Shotsplat1"], hitPoint, Quaternion.Euler(90,transform.eulerAngles.y+Random.Range(-40f,40f),0));
				Core.RemovePooledPrefab(transform);
				
			}
		}
	}
}
