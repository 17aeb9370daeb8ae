/*
 * Holds per-location settings used during world generation: size type, biome list, rarity gate,
 * difficulty, spawn point and pathfinding grid adjustments. checkRandom turns a random number into
 * a spawn decision by rarity, applyPathfinding changes a grid graph, and getPreset looks a preset
 * up by location name.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocationPreset : MonoBehaviour
{
    #region Enums
    public enum Type
    {
        big = 0,
        medium = 100,
        mini = 200
    }
    #endregion


    #region nested classes
    [System.Serializable]
    public class PathfindingPreset
    {
        public float nodeSizeOverride;
        public Vector2 size;
        public Vector3 center;
    }
    #endregion



    #region attributes
    public Type type;
    public bool active = false;
    public bool unique = false;
    public bool mustSpawn = false;
    public bool markedOnMap = false;
    public List<Biome.Type> biomeTypes;
    public Rarity rarity;
    public int difficulty = 0;
    public bool spawned;
    public Vector3 center;
    public Vector3 playerSpawnPosition = Vector3.zero;
    public bool noPathfinding = false;
    public PathfindingPreset pathfindingPreset;
    #endregion


    #region Function
    /// <summary>
    /// Expects random in 0..1; common always passes, uncommon needs at least 0.25, rare 0.5,
    /// veryRare 0.75, extremelyRare 0.9 and easterEgg 0.98, and any other rarity fails, so 0.6
    /// passes rare but not veryRare.
    /// </summary>
    public bool checkRandom(float random)
    {
        if (rarity == Rarity.common)
        {
            return true;
        }

        else if (rarity == Rarity.uncommon)
        {
            if (random >= 0.25f)
                return true;
        }

        else if (rarity == Rarity.rare)
        {
            if (random >= 0.5f)
                return true;
        }

        else if (rarity == Rarity.veryRare)
        {
            if (random >= 0.75f)
                return true;
        }

        else if (rarity == Rarity.extremelyRare)
        {
            if (random >= 0.90f)
                return true;
        }

        else if (rarity == Rarity.easterEgg)
        {
            if (random >= 0.98f)
                return true;
        }

        return false;
    }
    #endregion

    public void applyPathfinding(Pathfinding.GridGraph graph)
    {
        // A zero size keeps the graph's dimensions; otherwise values are truncated, so (50.7, 30)
        // gives width 50 and depth 30.
        if (pathfindingPreset.size != Vector2.zero)
        {
            graph.width = (int)pathfindingPreset.size.x;
            graph.depth = (int)pathfindingPreset.size.y;
        }
        // The center is shifted by the preset's center rather than replaced by it.
        graph.center += pathfindingPreset.center;
        if (pathfindingPreset.nodeSizeOverride != 0f)
            graph.nodeSize = pathfindingPreset.nodeSizeOverride;

        // Recomputes the graph's size after width, depth or node size may have changed.
        graph.UpdateSizeFromWidthDepth();
    }

    /// <summary>
    /// With random generation the name is matched against the generator's preset lists, otherwise a
    /// prefab is loaded from Resources/LocationPresets; returns null when nothing matches.
    /// </summary>
    public static LocationPreset getPreset(string locationName)
    {

        if (Core.randomGeneration == true)
        {
            // locationPresets is searched before mustSpawnLocations, and the first name match
            // wins.
            for (int i = 0; i < Core.WorldGenerator.locationPresets.Count; i++)
            {
                if (Core.WorldGenerator.locationPresets[i].name == locationName)
                {
                    return Core.WorldGenerator.locationPresets[i];
                }
            }
            for (int i = 0; i < Core.WorldGenerator.mustSpawnLocations.Count; i++)
            {
                if (Core.WorldGenerator.mustSpawnLocations[i].name == locationName)
                {
                    return Core.WorldGenerator.mustSpawnLocations[i];
                }
            }
        }
        else
        {
            var locationGO = Resources.Load("LocationPresets/" + locationName, typeof(GameObject)) as GameObject;
            if (locationGO != null)
            {
                return locationGO.GetComponent<LocationPreset>();
            }
        }

        return null;



    }
}
