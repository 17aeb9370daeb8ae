/*
 * Spawns randomly chosen prefabs at a random distance around this object. When no saved game is
 * loading, Start either registers the spawner with Core.WorldGenerator for random generation or
 * spawns at once. spawnObject waits a short random delay, rolls against probability, picks one
 * entry and places it objAmount times, each placement retrying when Core.canSpawnHere refuses the
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomObjectSpawner : MonoBehaviour
{
    public List<UnityEngine.Object> objects;
    public int objAmount;
    public float probability;
    public float maxRange;
    public float minRange;
    public bool isEnabled;
    public bool active = true;

    void Start()
    {
        if (!Core.loadingGame)
        {
            if (Core.randomGeneration)
            {
                Core.WorldGenerator.randomObjectSpawners.Add(this);
            }
            else
            {
                spawnObject();
            }
        }
    }

    public void spawnObject()
    {
        if (!isEnabled)
        {
            return;
        }
        Core.Controller.Invoke(() =>
        {
            // Cleared whenever the delayed call runs, even if the roll fails.
            active = false;
            float val = UnityEngine.Random.Range(0f, 1f);
            // A uniform roll, so probability 0.3 spawns about 30% of the time and 0 or less never
            // does.
            if (probability > val && objects.Count > 0)
            {
                // The integer overload excludes the upper bound, so the index stays in range.
                UnityEngine.Object randObj = objects[UnityEngine.Random.Range(0, objects.Count)];
                if (randObj != null)
                {
                    for (int i = 0; i < objAmount; i++)
                    {
                        tryToSpawn(randObj, 0);
                    }
                }
                else if (Core.displayTestMessages)
                {
                    Debug.LogError("Brak randomObjectu", gameObject);
                }
            }
        }, UnityEngine.Random.Range(0.01f, 0.2f));
    }
    void tryToSpawn(UnityEngine.Object objectToSpawn, int timesTried)
    {
        // Unity's null check stops work once this component has been destroyed.
        if (this == null) return;
        // Counting starts at 0, so each copy gets at most three attempts before it is dropped.
        timesTried++;
        Vector3 randomPoint = Core.RandomOnUnitCircle3(UnityEngine.Random.Range(minRange, maxRange));
        if (Core.canSpawnHere(gameObject.transform.position + randomPoint))
        {
            var newObj = Core.AddPrefab(objectToSpawn, randomPoint, Quaternion.Euler(90, Core.getRandomHalfRotation(), 0), gameObject);
            Character c = newObj.GetComponent<Character>();
            if (c != null)
            {
                c.enableComponents(true);
                newObj.transform.position = new Vector3(newObj.transform.position.x, 2, newObj.transform.position.z);
            }
            Core.addToSaveable(newObj);
        }
        else if (timesTried < 3)
        {
            tryToSpawn(objectToSpawn, timesTried);
        }
    }
}
