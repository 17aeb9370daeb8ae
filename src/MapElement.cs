using UnityEngine;

/// <summary>
/// Something the world map can show (a location, a road, a death drop). It is shown once the player
/// finds it or something reveals it; elementName is the name the map knows it by.
/// </summary>
public class MapElement : MonoBehaviour
{
	public string elementName;
	public float rotation;
	public bool selectable = true;
	public bool dontInitialize;
	public bool shown;

	/// <summary>Puts the element on the map; elements revealed by name before are shown.</summary>
	public void initialize()
	{
		if (string.IsNullOrEmpty(elementName))
			elementName = Core.getTrueLocationName(name);
		Map map = Core.Map;
		if (!map.elements.Contains(this))
			map.elements.Add(this);
		if (map.shownElements.Contains(elementName))
			shown = true;
	}

	public class SaveState
	{
		public string elementName;
		public float rotation;
		public bool selectable;
		public bool shown;

		public SaveState() {}

		public SaveState(MapElement element)
		{
			elementName = element.elementName;
			rotation = element.rotation;
			selectable = element.selectable;
			shown = element.shown;
		}

		public void loadValues(MapElement element)
		{
			element.elementName = elementName;
			element.rotation = rotation;
			element.selectable = selectable;
			element.shown = shown;
		}
	}
}
