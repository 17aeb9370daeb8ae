/*
 * Spawns the night mushroom prefab of the player's current big location at this spawner's
 * position. It then registers the new object with a world chunk so it is tracked among that
 * chunk's night-spawned objects. If the location or its prefab is missing, it only logs an error
 * and spawns nothing.
 */
using UnityEngine;

public class WormsSpawner : MonoBehaviour 
{
    public enum WormsSpawnerType
    {
        common = 0,
        uncommon = 100,
        rare = 200,
    }

	public WormsSpawner() 
    {
	}

    public void spawn()
    {
        if (Core.Player.whereAmI.bigLocation != null)
        {
            // instantiate NightMushroom
            Object mushroomPref = Core.Player.whereAmI.bigLocation.nightMushroom;
            if(mushroomPref != null)
            {
                // The position comes from this spawner's transform, projected with
                // PosType.normalDown2. The rotation of 90 degrees around X lays the object flat.
                GameObject mushroom = Core.AddPrefab(mushroomPref, Core.getYPos(transform.position, PosType.normalDown2, true), Quaternion.Euler(90f, 0, 0), null, true);

                if (mushroom != null)
                {
                    // The chunk is looked up from the player's position, not the mushroom's. If no
                    // chunk is found there, the mushroom stays in the scene but is not added to
                    // any list.
                    WorldChunk chunk = WorldChunk.getChunkAtPos(Core.Player._transform.position);
                    if (chunk != null)
                    {
                        chunk.nightSpawnedObjects.Add(mushroom);
                    }
                }
            }
            else
            {
                Debug.LogError("NightMushroom not found for loc " + Core.Player.whereAmI.bigLocation.name);
            }
        }
        else
        { 
            Debug.LogError("Big location not found to spawn mushroom!"); 
        }
    } 
}
