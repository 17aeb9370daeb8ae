/*
 * Builds the requirements popup beside the hovered construction icon. It lays out a background
 * clipped to fit the number of requirements, a bottom piece, one row per requirement and spacers
 * between the rows. Pooled pieces and rows are tracked in separate lists so close can return or
 * destroy them all and then hide the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstructionPopup : MonoBehaviour
{
	public tk2dTextMesh title;
	public List<ConstructionPopupItem> items;

	private List<Transform> pooledItems = new List<Transform>();

	void Start()
	{
        // Hidden until initialize; the title mesh is found by the child path Upperbar/Title.
        gameObject.SetActive(false);
        title = transform.Find("Upperbar").transform.Find("Title").gameObject.GetComponent<tk2dTextMesh>();
	}
	
	public void initialize(string barricadeType)
	{
        gameObject.SetActive(true);
        transform.position = Core.ConstructionMenu.selectedIcon.transform.position + new Vector3(97, 0, -80);
        title.text = Core.ConstructionMenu.selectedIcon.title;
		title.Commit();
		
		tk2dClippedSprite popupBackground = Core.AddPooledPrefab("UI", "PopupBackground_small", transform.position + new Vector3(0, 0, -300), Quaternion.Euler(90, 0, 0), transform).GetComponent<tk2dClippedSprite>();
		
		// With 2 requirements, yIncrement is 73 and clipTopRight.y is 1 - 73/298, about 0.755. The
		// bottom piece then sits at z offset 298 - 146 - 2 = 150.
		float yIncrement = Core.ConstructionMenu.selectedIcon.requirements.Count*36.5f;

		popupBackground.clipTopRight = new Vector2(1, 1-((yIncrement)/298));
		popupBackground.Build();
		pooledItems.Add(popupBackground.transform);
		
		// Attach bottom graphic
		Transform popupBottom = Core.AddPooledPrefab("UI", "PopupBottom_small", popupBackground.transform.position + new Vector3(0, 0, 298-(yIncrement*2)-2), Quaternion.Euler(90, 0, 0), transform);
		pooledItems.Add(popupBottom);
		
		for(int i = 0; i < Core.ConstructionMenu.selectedIcon.requirements.Count; i++)
		{ 														// type, amount, y scale
			ConstructionRequirement req = Core.ConstructionMenu.selectedIcon.requirements[i];
			// Rows step 72 units apart, so rows 0, 1 and 2 sit at z -40, -112 and -184.
			ConstructionPopupItem item = Core.AddPrefab("UI/ConstructionPopupItem", new Vector3(0, 0, (-40+(i*-72))), Quaternion.Euler(90, 0, 0), gameObject).GetComponent<ConstructionPopupItem>();

			if (req.reclaim)
				item.initializeReclaim(req.type, req.amount, 0);
			else
				item.initialize(req.type, req.amount, 0);
			// Rows whose requirement is unmet are tinted red.
			if(!req.met)
			{
				tk2dSprite sprite = item.GetComponent<tk2dSprite>();
				if(sprite != null) sprite.color = new Color(255, 0, 0, 255);
			}
			
			items.Add(item);
			// Spacers go only between rows, so n rows get n - 1 spacers.
			if(i < Core.ConstructionMenu.selectedIcon.requirements.Count-1)
			{
				Transform spacer = Core.AddPooledPrefab("UI", "PopupSpacer_small", item.transform.position + new Vector3(0, 1, -37), Quaternion.Euler(90, 0, 0), transform);
				pooledItems.Add(spacer);
			}
		}
	}
	
	public void close()
	{
		for(int i = 0; i < pooledItems.Count; i++)
		{
			Core.RemovePooledPrefab(pooledItems[i]);
		}
		pooledItems.Clear();

		// Rows come from AddPrefab rather than the pool, so they are destroyed instead of
		// returned.
		for (int i = 0; i < items.Count; i++)
			Destroy(items[i].gameObject);
		items.Clear();

        gameObject.SetActive(false);
	}
}
