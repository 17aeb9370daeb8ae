/*
 * Runs the levelling screen. show fades both black screens in, pauses the game and starts a
 * cooking sound. Half a second later onTweenedBlackScreenTop activates the menu and lays out the
 * hotbar and inventory. hide runs in reverse, and disableGO, invoked 0.5 s later, saves when no
 * dream is pending, restores the main camera and hotbar, and then fades the screens back out.
 * updateLiquid shows the experience gained within the current level; when the liquid is full,
 * checkIfWantToLevel grants a skill point.
 */
using UnityEngine;
using DG.Tweening;

public class LevelingMenu : MonoBehaviour {
	
	public Transform LevelingLiquid;
	public Transform InventoryBackground;
	
	/// <summary>
	/// Unclamped target Z for the liquid: 5 is empty, and 0 or below means the requirement is met.
	/// </summary>
	float destPosZ;
	
	/// <summary>
	/// Set once the liquid is full. It blocks hide until show or resetLiquid clears it.
	/// </summary>
	public bool wantToLevel;
	
	public tk2dTextMesh Dose;
	public tk2dTextMesh Ml;
	
	AudioObject cookingAO;

    public bool openedAndTweened;
	
	// Use this for initialization
	void Start () {
		Core.Controller.onScreenSizeChanged += onScreenSizeChanged;
	}
	
	void onScreenSizeChanged() {
		if(gameObject.activeInHierarchy)
			positionInventory();
	}
	
	void positionInventory() {
		// These positions come from the screen size, so they are recomputed on every screen size
		// change while the menu is active.
		Core.Hotbar.thisUI.transform.position = new Vector3(Screen.width/4, transform.position.y + 25, Screen.height/1.2f);
		Core.Inventory.thisUI.transform.position = new Vector3(Screen.width/4+60, transform.position.y + 25, Screen.height/1.2f);
		InventoryBackground.position = new Vector3(Screen.width/4+59, transform.position.y + 5, Screen.height/1.2f-240);
	}
	
	public void show() {
		Core.forbidInputs = true;
		
		wantToLevel = false;
		
		Core.Player.inLevelingMenu = true;
		Core.Player.closePopups();
		updateLiquid();
		Core.UI.blackScreen.GetComponent<tk2dBaseSprite>().color = new Color(0, 0, 0, 0);
		Core.UI.tweenBlackScreen(new Color(0, 0, 0, 1), 0.5f);
		Core.UI.blackScreenTop.GetComponent<tk2dBaseSprite>().color = new Color(0, 0, 0, 0);
		Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 1), 0.5f);
		
		// Matches the 0.5 s fade, so the menu appears only once the screen is black.
		Core.Controller.Invoke(onTweenedBlackScreenTop, 0.5f);
		
		Dose.text = Language.Get("Dose", "UI") + ": " + (Core.Player.currentLevel + 1);
		
		Core.pause();
		cookingAO = AudioController.Play("UI_cooking");
		
	}
	
	void onTweenedBlackScreenTop() {
		Core.forbidInputs = false;
		
		gameObject.SetActive(true);
		InventoryBackground.gameObject.SetActive(true);
		
		Core.CamMain.gameObject.SetActive(false);
		
		Core.Inventory.show();
		
		positionInventory();
		
		Core.Hotbar.refresh();

        Core.tweenColorInChildren(gameObject, new Color(1f, 1f, 1f, 1f), 0.1f);

        Core.tweenColor(transform.Find("BackgroundTop").gameObject, new Color(1f, 1f, 1f, 0.2f), 0.5f);
        Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 0), 0.5f);

        openedAndTweened = true;
	}
	
	public void hide(bool forceHide = true) {
		// forceHide closes the menu before its opening tween has finished, but never while a skill
		// point is pending or the skills screen is open.
		if(!Core.SkillsMenu.opened && !wantToLevel && gameObject.activeInHierarchy && (openedAndTweened || forceHide)) {
			Core.forbidInputs = true;
			openedAndTweened = false;
			Core.Player.inLevelingMenu = false;
			
			Core.tweenColor(Core.UI.blackScreenTop, new Color(0, 0, 0, 1), 0.5f);
			
			Core.inventoryController.itemPopup.hide();
			
			if(!Core.dreams.wantToDream)
				Core.unpause();
			
			if(cookingAO != null) {
				cookingAO.Stop();
				cookingAO = null;
			}
			
			Core.Controller.Invoke(disableGO, 0.5f);
		}
	}
	
	void disableGO() {
        if (!Core.dreams.dreamPrepared && !Core.dreams.dreaming && !Core.dreams.wantToDream)
		    Core.saveManager.Save(true,true,false);

		InventoryBackground.gameObject.SetActive(false);
		Core.CamMain.gameObject.SetActive(true);
		
		Core.Inventory.hide();
		
		Core.Hotbar.thisUI.transform.localPosition = Core.Hotbar.position;
		Core.Hotbar.refresh();
		Core.Hotbar.thisUI.SendMessage("init");
		
		gameObject.SetActive(false);

        Core.Controller.Invoke(() => {
            Core.forbidInputs = false;
            Core.tweenColorInChildren(gameObject, new Color(1f, 1f, 1f, 0f), 0.1f);
            Core.UI.tweenBlackScreen(new Color(0, 0, 0, 0), 0.5f);
            Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 0), 0.5f);
        }, 0.1f);
	}
	
	public void resetLiquid() {
		wantToLevel = false;
		LevelingLiquid.localPosition = new Vector3(LevelingLiquid.localPosition.x, -1, 5);
		updateLiquid();
	}
	
	public void updateLiquid() {
		float exp = Core.Player.experience;
		// Above level 0, both values are measured from the previous level's requirement. Example:
		// requirements 100 then 250, level 1 and experience 175 give 75/150 ml and destPosZ =
		// -(75/150)*5+5 = 2.5.
		float req = Core.Player.levelRequirements[Core.Player.currentLevel];
		
		if(Core.Player.currentLevel > 0) {
			exp = Core.Player.experience - Core.Player.levelRequirements[Core.Player.currentLevel - 1];
			req = Core.Player.levelRequirements[Core.Player.currentLevel] - Core.Player.levelRequirements[Core.Player.currentLevel - 1];
		}
		
		Ml.text = exp + "/" + req +  "ml";
		destPosZ = -(exp/req)*5+5;
		
		// The tween uses the clamped value, but the wantToLevel test below uses the raw one.
		// SetUpdate(true) lets the tween run while the game is paused.
		float finalDest = Mathf.Clamp(destPosZ, 0, 5);
        LevelingLiquid
			.DOLocalMoveZ(finalDest, 1.1f)
			.SetUpdate(true)
            .OnComplete(checkIfWantToLevel);
		
		if(destPosZ <= 0) {
			wantToLevel = true;
		}
	}
	
	void checkIfWantToLevel() {
		// Grants a point only while the menu is open, the skills screen is closed and no tween on
		// the liquid is active.
		if(wantToLevel && Core.Player.inLevelingMenu && !Core.SkillsMenu.opened && !DOTween.IsTweening(LevelingLiquid)) {
			Core.Player.skills.SkillPoints ++;
			Core.SkillsMenu.showHideTiers();
		}
	}
}
