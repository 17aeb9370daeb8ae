/*
 * Spawns at most one character per spawnCharacter call, after a short random delay and a chance
 * roll. The character is placed at this point under the point's parent, registered for saving, and
 * added to the given Location's character list. Only the most recent spawn is tracked, and that is
 * what destroyCharacter removes. SaveState copies the inspector settings, storing waypoints as
 * IDs, so loadValues can rebuild the point on load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterSpawnPoint : MonoBehaviour
{
    public CharacterType type;
    [Range(0f, 1f)]
    public float spawnChance;
    public bool useInsideWaypoints;
    public List<Waypoint> waypoints = new List<Waypoint>();
    Location location;
    Character spawnedCharacter;
    
    void Awake()
    {
        // Flattens the point to ground height (y = 0) before any spawn uses its position.
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
    }
    
    IEnumerator waitToSpawnCharacter()
    {
        // The random delay of 0.1 to 1 seconds staggers points that are triggered together.
        yield return new WaitForSeconds(Random.Range(0.1f, 1f));
        float chance = Random.Range(0f, 1f);
        
        // With spawnChance 0.3, a roll of 0.25 spawns and a roll of 0.6 does not; at 1 every roll
        // passes.
        if(spawnChance >= chance)
        {
            // The prefab path comes from the enum name, and the character is placed at the point's
            // local position under the same parent.
            Character c = Core.AddPrefab("Characters/"+type.ToString(), transform.localPosition, Quaternion.Euler(90, 0, 0), transform.parent.gameObject).GetComponent<Character>();
            if (c!=null)
            {
                c.isActive = true;
                spawnedCharacter = c;
                
                if(useInsideWaypoints)
                    c.usesInsideWaypoints = true;
                
                // Custom waypoints replace the character's own only when this list is non-empty.
                if(waypoints.Count>0)
                {
                    c.setWaypoints(waypoints);
                    c.usesCustomWaypoints = true;
                }
                Core.addToSaveable(c.gameObject, true, true);
                if (location!=null && !location.charactersList.Contains(c))
                    location.charactersList.Add(c);
            }
        }
    }
    
    
    
    public void spawnCharacter(Location _location)
    {
        location = _location;
        // Coroutines cannot start on an inactive object, so an inactive point stores the location
        // but spawns nothing.
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(waitToSpawnCharacter());
        }
    }
    
    public void destroyCharacter()
    {
        if(spawnedCharacter!=null && spawnedCharacter.gameObject!=null)
        {
            Destroy(spawnedCharacter.gameObject);
        }
        // Cleared even when there was nothing to destroy.
        spawnedCharacter = null;
    }
    
    public class SaveState
    {
        public CharacterType type;
        public float spawnChance;
        public bool useInsideWaypoints;
        public List<int> waypointsIDs = new List<int>();
        
        public SaveState(){}
        
        public SaveState(CharacterSpawnPoint spawnPoint)
        {
            type = spawnPoint.type;
            spawnChance = spawnPoint.spawnChance;
            useInsideWaypoints = spawnPoint.useInsideWaypoints;
            waypointsIDs = Helpers.getIDsFrom<Waypoint>(spawnPoint.waypoints);
        }
        
        public void loadValues(CharacterSpawnPoint spawnPoint)
        {
            spawnPoint.type = type;
            spawnPoint.spawnChance = spawnChance;
            spawnPoint.useInsideWaypoints = useInsideWaypoints;
            spawnPoint.waypoints = Helpers.getComponentsFromIDs<Waypoint>(waypointsIDs);
        }
    }
}
