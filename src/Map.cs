using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The world map (on its own UI object, shown while opened). It keeps the map elements and the
/// names of those the player has found or been told about; opening it pauses the game.
/// </summary>
public class Map : MonoBehaviour
{
	public bool opened;
	public bool seeAllElements;
	public List<MapElement> elements = new List<MapElement>();
	public List<string> shownElements = new List<string>();

	/// <summary>Puts every map element of the world on the map, except those marked dontInitialize.</summary>
	public void initialize()
	{
		foreach (MapElement element in Object.FindObjectsOfType<MapElement>(true)) {
			if (!element.dontInitialize)
				element.initialize();
		}
	}

	public void openClose()
	{
		if (opened) close();
		else open();
	}

	public void open()
	{
		Core.Player.deselectObject();
		Core.UI.hidePlayerUI();
		Core.pause();
		opened = true;
		gameObject.SetActive(true);
	}

	public void close()
	{
		if (opened) {
			opened = false;
			gameObject.SetActive(false);
			Core.UI.showPlayerUI();
			Core.unpause();
			Core.Player.selectCurrentInteractedWithObject();
		}
	}

	public void showElement(MapElement element)
	{
		element.initialize();
		element.shown = true;
		if (!shownElements.Contains(element.elementName))
			shownElements.Add(element.elementName);
	}

	/// <summary>Reveals the elements of that name; one that is put on the map later shows too.</summary>
	public void showElement(string elementName)
	{
		if (!shownElements.Contains(elementName))
			shownElements.Add(elementName);
		for (int i = 0; i < elements.Count; i++) {
			if (elements[i] != null && elements[i].elementName == elementName)
				elements[i].shown = true;
		}
	}

	public void showAllElements()
	{
		foreach (MapElement element in Object.FindObjectsOfType<MapElement>(true))
			showElement(element);
	}

	public class SaveState
	{
		public List<string> shownElements = new List<string>();

		public SaveState() {}

		public SaveState(Map map)
		{
			shownElements = new List<string>(map.shownElements);
		}

		public void loadValues(Map map)
		{
			map.shownElements = new List<string>(shownElements);
		}
	}
}
