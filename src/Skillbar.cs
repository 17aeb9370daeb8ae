/*
 * Shows one icon per character-effect type in a row, 60 units apart. Adding an effect first
 * destroys any icon of the same type, then takes a pooled icon, tints it and appends it to the
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class Skillbar : MonoBehaviour {
	public List<UIEffectIcon> effectIcons;
	
	void Start () {
		
	}
	
	public UIEffectIcon addIcon(CharacterEffect effect) {
		deleteThisTypeOfEffect(effect);
		// The x offset is the count left after the delete, so three remaining icons put the new
		// one 180 units right of this transform.
		UIEffectIcon effectIcon = Core.AddPooledPrefab("UI", "UISkillbarEffect", transform.position + new Vector3(effectIcons.Count * 60, 0f, 0f), Quaternion.Euler(90f, 0f, 0f), transform, false).GetComponent<UIEffectIcon>();
		// Both halves reduce to not positive, so any non-positive effect, neutral or not, gets the
		// reddish tint.
		if ((!effect.isPositive && !effect.isNeutral) || (!effect.isPositive && effect.isNeutral)) {
			effectIcon.sprite.color = new Color(1f, 0.45f, 0.45f);
		}else{
			effectIcon.sprite.color = new Color(1f, 1f, 1f);
		}
		effectIcon.initialize(effect);
		effectIcons.Add(effectIcon);
		return effectIcon;
	}
	
	void deleteThisTypeOfEffect(CharacterEffect effect) {
		// Walks backward so that removing an entry does not shift the indexes still to be visited;
		// null entries are skipped and stay in the list.
		for (int count = effectIcons.Count-1; count >= 0; count --) {
			if (effectIcons[count] != null) {
				if (effectIcons[count].characterEffect.type == effect.type) {
					UIEffectIcon iconToDelete = effectIcons[count];
					effectIcons.Remove(iconToDelete);
					Destroy(iconToDelete.gameObject);
				}
			}
		}
	}
	
	public void repositionIcons() {
		for (int count = 0; count < effectIcons.Count; count ++) {
			if (effectIcons[count] != null) {
				// Placement follows list index, so the third icon sits at local x 120 and null
				// entries still hold their slot.
				effectIcons[count].transform.localPosition = new Vector3(count * 60,0f,0f);
			}
		}
	}
}
