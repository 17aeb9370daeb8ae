/*
 * Localizes its object on Start or on refresh. Sprite objects switch to a language-specific
 * collection, text meshes run their text through Language.Get, and an optional box collider is
 * rebuilt a frame later.
 */
using UnityEngine;
using System.Collections;

public class LocalizedText : MonoBehaviour {

	public bool textureBased;
	public bool createBoxCollider;
    public bool dontTrimSpriteName;

	// Use this for initialization
	void Start () {
		refresh();
	}

    public void refresh() {
		if(textureBased) {
			tk2dSprite sprite = GetComponent<tk2dSprite>();

			// The last two characters of the collection name are swapped for the LanguageCode
			// pref, so 'MenuEN' with code 'DE' loads 'MenuDE'. The sprite name is trimmed the same
			// way unless dontTrimSpriteName is set.
			tk2dSpriteCollectionData data = Resources.Load(sprite.Collection.name.Substring(0, sprite.Collection.name.Length - 2) + PlayerPrefs.GetString("LanguageCode"), typeof(tk2dSpriteCollectionData)) as tk2dSpriteCollectionData;
			if(data != null) {
			    int removeAmount = 2;
			    if (dontTrimSpriteName)
			        removeAmount = 0;
                Core.Controller.removeFromLoadedTextures(sprite);
                sprite.SetSprite(data, sprite.CurrentSprite.name.Substring(0, sprite.CurrentSprite.name.Length - removeAmount) + PlayerPrefs.GetString("LanguageCode"));
                Core.Controller.addToLoadedTextures(sprite);
            } else {
				Debug.LogError("Sprite data not found!");
			}
		} else {
			tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
		
			//add Language from language script to text
			textMesh.text = Language.Get(textMesh.text, "UI");
			textMesh.Commit();
		}
		
		if(createBoxCollider) {
			Destroy(GetComponent<BoxCollider>());
			StartCoroutine(addCollider());
		}
    }
	
	IEnumerator addCollider() {
		// Destroy is deferred to the end of the frame, so waiting one frame lets the old collider
		// go before a new one is added.
		yield return 0;
		BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
		if(boxCollider == null) {
			boxCollider = gameObject.AddComponent<BoxCollider>();
		}
		if(boxCollider.size.z == 0)
			boxCollider.size += new Vector3(0, 0, 10); 
	}
}
