using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
	/// <summary>Every spawned location's area is centred on its marker (the preset's centre offset turned with it).</summary>
	static void assertLocationsAtTheirMarkers()
	{
		LocationMarker[] markers = UnityEngine.Object.FindObjectsOfType<LocationMarker>(true).Where(m => m.thisLocation != null).ToArray();
		Assert.Equal(Core.WorldGenerator.locations.Count, markers.Length);
		foreach (LocationMarker m in markers) {
			Vector3 centre = m.thisLocation.GetComponent<Collider>().bounds.center;
			Assert.True(Core.trueDistance(centre, m.transform.position) < 1f, m.thisLocation.name + " is off its marker");
		}
	}

	[Fact]
	public void J5_aNewGameGeneratesTheWorldFromThePresetAndPutsThePlayerAtHisSpawn()
	{
		string log = logOf(() => startNewGame());
		Assert.DoesNotContain("Exception:", log);
		Assert.DoesNotContain("No possible respawn locations", log);
		WorldGenerator gen = Core.WorldGenerator;
		Assert.False(Core.Player.firstPlay);

		// The 2x2 preset grid, ringed by half-size border chunks.
		Assert.Equal(4, gen.worldChunks.Count(c => !c.isBorderChunk));
		Assert.Contains(gen.worldChunks, c => c.isBorderChunk);
		Assert.All(gen.worldChunks.Where(c => c.isBorderChunk), c => Assert.Equal(3000f, Mathf.Min(c.GetComponent<BoxCollider>().size.x, c.GetComponent<BoxCollider>().size.z)));
		// The preset chunks' locations, the biome's grid object and three respawn tents, each at its marker.
		Assert.Equal(new[] { "forest_hut_01_done", "gridObj_forest_camp_01_done", "gridObj_tent_respawn_01_done", "gridObj_tent_respawn_01_done", "gridObj_tent_respawn_01_done", "med_cottage_tree_01_done" }, gen.locations.Select(l => l.name).OrderBy(n => n));
		Assert.All(gen.locations.Where(l => l.name == "gridObj_tent_respawn_01_done"), l => Assert.False(WorldChunk.getChunkAtPos(l.transform.position).isBorderChunk));
		assertLocationsAtTheirMarkers();
		// Forest road tiles between them, each typed like the tile it is.
		RoadTile[] tiles = gen.RoadsGO.GetComponentsInChildren<RoadTile>(true);
		Assert.NotEmpty(tiles);
		Assert.All(tiles, t => Assert.Equal("road_forest_" + t.type, t.name));
		// The nine path graphs are scanned; the road graph is gone.
		Assert.Equal(9, AstarPath.active.graphs.Length);
		Assert.All(AstarPath.active.graphs, g => Assert.NotNull(((Pathfinding.GridGraph)g).nodes));
		// The first save, the player at the base's spawn, the clock running.
		Assert.True(File.Exists(Path.Combine(dataPath, "prof1", "savs.dat")));
		Vector3 spawn = gen.playerBase.GetComponent<Location>().playerSpawn.transform.position;
		Assert.True(Core.Player.gameObject.activeSelf && Core.Player.isActive);
		Assert.True(Core.trueDistance(spawn, Core.Player.transform.position) < 1f);
		int time = Core.Controller.CurrentTime;
		run(1f);
		Assert.True(Core.Controller.CurrentTime > time);
	}

	/// <summary>
	/// A random grid (not the preset): the small world's 9 chunks around the base at the origin; the others take a
	/// random biome location or a must-spawn one listed only there, and a location that keeps its own yaw still
	/// lands on its marker.
	/// </summary>
	[Fact]
	public void aRandomGridPutsTheBaseInTheMiddleAndALocationInEveryOtherChunk()
	{
		Core.smallWorld = true;
		Application.sceneBuilder = (name, additive) => {
			Scenes.build(name, additive);
			if (name == "nowySwiat_zborderami_2") {
				WorldGenerator gen = Core.WorldGenerator;
				gen.predefinedGrid = false;
				LocationPreset hut = gen.locationPresets.Find(p => p.name == "forest_hut_01");
				gen.locationPresets.Remove(hut);
				gen.mustSpawnLocations.Add(hut);
			} else if (name == "forest_hut_01") {
				GameObject.Find(name).GetComponent<Location>().dontRotate = true;
			}
		};
		startNewGame();
		WorldGenerator g = Core.WorldGenerator;

		Assert.Equal(9, g.worldChunks.Count);
		Assert.All(g.worldChunks, c => Assert.False(c.isBorderChunk));
		Assert.Equal(Vector3.zero, g.worldChunks.Single(c => c.centralChunk).transform.position);
		Assert.Equal(Vector3.zero, g.playerBase.transform.position);
		Location[] huts = g.locations.Where(l => l.name == "forest_hut_01_done").ToArray();
		Assert.Equal(8, huts.Length);
		Assert.All(huts, l => Assert.Equal(0f, l.transform.eulerAngles.y));
		assertLocationsAtTheirMarkers();
	}

	/// <summary>A biome whose only preset is unique leaves the random chunks after the first without a location.</summary>
	[Fact]
	public void aUniquePresetSpawnsOnceAndTheOtherChunksStayEmpty()
	{
		Core.smallWorld = true;
		Application.sceneBuilder = (name, additive) => {
			Scenes.build(name, additive);
			if (name == "nowySwiat_zborderami_2") {
				Core.WorldGenerator.predefinedGrid = false;
				Core.WorldGenerator.locationPresets.Find(p => p.name == "forest_hut_01").unique = true;
			}
		};
		startNewGame();
		Assert.Single(Core.WorldGenerator.locations, l => l.name == "forest_hut_01_done");
		assertLocationsAtTheirMarkers();
	}

	/// <summary>After generation a marker's scene shows at once, and an object with a round collider registers on the nodes under it.</summary>
	[Fact]
	public void afterGenerationAMarkersSceneShows_aRoundColliderRegistersOnItsNodes()
	{
		startNewGame();
		LocationMarker marker = Core.AddPrefab("LocationMarker", Core.Player.transform.position, Quaternion.identity).GetComponent<LocationMarker>();
		marker.StartCoroutine(marker.spawnScene("border_rocks_01", null));
		run(0.1f);
		Assert.True(Core.Locations.transform.Find("border_rocks_01_done").gameObject.activeSelf);

		GameObject rock = new GameObject("Rock");
		rock.transform.position = Core.Player.transform.position;
		rock.AddComponent<SphereCollider>().radius = 600f;
		Core.WorldGrid.registerToNodes(rock, new Vector2(1200f, 1200f), WorldGrid.Cullable.Type.large);
		Assert.NotEmpty(rock.GetComponent<CullableObject>().nodes);
	}

	/// <summary>A random object spawner places objAmount objects; one inside a location is switched off by it.</summary>
	[Fact]
	public void aRandomObjectSpawnerPlacesItsAmountUnlessItsLocationDisablesIt()
	{
		startNewGame();
		GameObject prefab = (GameObject)Resources.Load("prefabs/Dummies/Dummy", typeof(GameObject));
		RandomObjectSpawner free = spawner(null, prefab);
		Location hut = Core.WorldGenerator.locations.Single(l => l.name == "forest_hut_01_done");
		RandomObjectSpawner inHut = spawner(hut.transform, prefab);
		hut.initializeStuff();
		run(0.1f);
		free.spawnObject();
		inHut.spawnObject();
		run(0.5f);
		Assert.Equal(3, free.transform.childCount);
		Assert.Equal(0, inHut.transform.childCount);
	}

	static RandomObjectSpawner spawner(Transform parent, GameObject prefab)
	{
		GameObject go = new GameObject("Spawner");
		go.transform.parent = parent;
		go.transform.position = new Vector3(100000f, 0f, 100000f);
		RandomObjectSpawner s = go.AddComponent<RandomObjectSpawner>();
		s.objects = new System.Collections.Generic.List<UnityEngine.Object> { prefab };
		s.objAmount = 3;
		s.probability = 1f;
		s.isEnabled = true;
		return s;
	}
}
