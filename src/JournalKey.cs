/*
 * Serializable key data that JournalDatabase.getKey reads from loaded prefabs.
 */
using UnityEngine;

public class JournalKey : MonoBehaviour {
	
	[System.Serializable]
	public class Key {
		
		public string type;
		public string iconType;
	}
	
	public Key key;
}
