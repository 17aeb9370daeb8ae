/*
 * Shows a localized dialogue message over this object, right away or after delay, and hands it
 * every numbered key message_1, message_2 and so on that exists in an unbroken run, so the message
 * can step through them.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisplayMessage : MonoBehaviour {
	
	public string message;
	public bool looping;
	public float delay;
	
	void Start () {
		if (delay>0)
			Core.Controller.Invoke(init,delay,true);
		else
			init();
	}
	
	void init() {
		CharacterMessage chm = Core.displayMessage(Language.Get(message+"_1","Dialogue"),  transform, 1f);
		chm.texts = getTexts();
		chm.looping = looping;
	}
	
	List<string> getTexts() {
		List<string> keys = new List<string>();
		// Stops at the first missing number and caps at 99 keys, so a gap after message_2 leaves
		// only two entries; keys are stored, not the translated texts.
		for (int i=1;i<100;i++) {
			if (Language.HasKey(message+"_"+i, "Dialogue")) {
				keys.Add(message+"_"+i);
			} else {
				break;
			}
		}
		return keys;
	}
}
