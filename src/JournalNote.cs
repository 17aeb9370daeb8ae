/*
 * Note data held on prefabs and returned by JournalDatabase.getNote. A Note carries its
 * description, texture and type, lists of Text and Button layouts, and pickup time fields.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
 

public class JournalNote : MonoBehaviour {

    [System.Serializable]
	public class Note {
		public string description;
		public Texture2D texture;
		public string type;
		
		public List<Text> texts = new List<Text>();
		public List<Button> buttons = new List<Button>();

	    /// <summary>
	    /// JournalNoteReference.pickup fills this from Core.Controller.CurrentTime, and the string
	    /// form from toNormalTime.
	    /// </summary>
	    public int timePickedUp;
	    public string timePickedUpString;
	}
	
	[System.Serializable]
	public class Text {
		public string text;
		public bool randomNumber;
		public Vector2 position;
		public float rotation;
		public tk2dFont font;
		public float size;
		public int wordWrap;
		public UnityEngine.Object textMeshOverride;
		public bool showMe;
		
	}

	[System.Serializable]
	public class Button {
		public string text;
		public Vector2 position;
		public float rotation;
		public Vector2 size;
		public bool showMe;
	}

    public Note note;
}
