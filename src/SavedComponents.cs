using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Names the component types an object needs beyond what it is rebuilt from on load (a prefab,
/// or a bare GameObject). Its state is restored first and adds each listed component the object
/// lacks, so the component states restored after it find their components.
/// </summary>
public class SavedComponents : MonoBehaviour
{
	public List<string> components = new List<string>();

	public class SaveState
	{
		public List<string> components = new List<string>();

		public SaveState() {}

		public SaveState(SavedComponents savedComponents)
		{
			components = new List<string>(savedComponents.components);
		}

		/// <summary>
		/// Names are game types, or engine types without their namespace ("BoxCollider").
		/// </summary>
		public void loadValues(SavedComponents savedComponents)
		{
			savedComponents.components = components;
			for (int i = 0; i < components.Count; i++)
			{
				System.Type type = typeof(SavedComponents).Assembly.GetType(components[i]) ?? typeof(Component).Assembly.GetType("UnityEngine." + components[i]);
				if (type != null && savedComponents.GetComponent(type) == null)
					savedComponents.gameObject.AddComponent(type);
			}
		}
	}
}
