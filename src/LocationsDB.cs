/*
 * Keeps an id list of location scenes: in the editor each Update rescans Assets/Locations for
 * .unity files, marks known entries active, appends unknown ones with the next id and rebuilds
 * locationNames. Entries whose scene file is gone stay in the list with active false.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LocationsDB : MonoBehaviour
{
    [SerializeField]
    public int currentID;

    public List<LocationData> locations;
    public string[] locationNames;

    private FileInfo[] info;

    void Awake()
    {

    }


    void Update()
    {

        if (Application.isEditor == true)
        {
            var d = new DirectoryInfo("Assets/Locations/");
            info = d.GetFiles("*.unity");
            // Clearing every flag first leaves only scenes found in this scan marked active.
            for (int i = 0; i < locations.Count; i++)
            {
                locations[i].active = false;
            }


            for (int i = 0; i < info.Length; i++)
            {
                addLocationToDB(i);
            }

            locationNames = new string[locations.Count];
            for (int i = 0; i < locations.Count; i++)
            {
                locationNames[i] = locations[i].name;
            }
        }

    }

    void addLocationToDB(int i)
    {

        for (int x = 0; x < locations.Count; x++)
        {
            // Cutting 6 characters strips ".unity", so "Town.unity" gives "Town".
            if (info[i].Name.Substring(0, info[i].Name.Length - 6) == locations[x].name)
            {

                locations[x].active = true;
                return;
            }
        }

        LocationData data = new LocationData();
        locations.Add(data);
        data.name = info[i].Name.Substring(0, info[i].Name.Length - 6);
        // New entries take currentID and advance it, so existing entries keep their ids.
        data.id = currentID;
        currentID++;

    }

}


[System.Serializable]
public class LocationData
{
    public string name;
    public int id;
    public bool active;

    void Start()
    {

    }

}
