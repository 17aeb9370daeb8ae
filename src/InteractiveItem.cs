/*
 * A switchable object that shows a full-screen picture. open pauses the game unless told not to,
 * and it shows the texture for the current isOn state on the "InteractiveItem" child of Core.UI.
 * switchMe flips the state, plays the switch sound, fires the on or off EventTriggers and redraws
 * the picture. close frees the texture and unpauses. SaveState stores isOn and the two triggers by
 * ID, and Start replays the on state when a game is loading.
 */
using System;
using UnityEngine;

public class InteractiveItem : MonoBehaviour
{
    public string textureOn;
    public string textureOff;
    public string switchSound;
    public EventTriggers onTrigger;
    public EventTriggers offTrigger;
    public bool isOn;
    public bool doesNotPauseGame;

    private void Start()
    {
        // During a load, a restored isOn of true is applied through switchOn, which fires the on
        // trigger silently because the sound is skipped while loading. Off items fire nothing.
        if (Core.loadingGame)
        {
            if (this.isOn)
            {
                this.switchOn();
            }
        }
    }

    public void switchMe()
    {
        if (this.isOn)
        {
            this.switchOff();
        }
        else
        {
            this.switchOn();
        }
        this.refreshUI();
    }

    public void switchOn()
    {
        this.isOn = true;
        if (!Core.loadingGame)
        {
            AudioController.Play(this.switchSound);
        }
        if (this.onTrigger != null)
        {
            this.onTrigger.fireEventTrigger(EventTrigger.Type.area, string.Empty, true);
        }
    }

    public void switchOff()
    {
        this.isOn = false;
        // Unlike switchOn, this plays the sound even while loading.
        AudioController.Play(this.switchSound);
        if (this.offTrigger != null)
        {
            this.offTrigger.fireEventTrigger(EventTrigger.Type.area, string.Empty, true);
        }
    }

    private void refreshUI()
    {
        GameObject picture = Core.UI.transform.Find("InteractiveItem").gameObject;
        // The old collider is removed and a new one is added after the rescale below. The
        // replacement BoxCollider is created after scaling, when it sizes itself to the renderer.
        UnityEngine.Object.Destroy(picture.GetComponent<BoxCollider>());
        string path = string.Empty;
        if (this.isOn)
        {
            path = this.textureOn;
        }
        else
        {
            path = this.textureOff;
        }
        Texture2D texture = Resources.Load("InteractiveItems/Textures/" + path) as Texture2D;
        picture.GetComponent<Renderer>().material.mainTexture = texture;
        // The scale is the texture size divided by 5. A 512×256 texture gives a scale of (102.4,
        // 1, 51.2).
        picture.transform.localScale = new Vector3(texture.width / 10f * 2f, 1f, texture.height / 10f * 2f);
        picture.GetComponent<PositionMe>().init();
        picture.AddComponent<BoxCollider>();
        picture.SetActive(true);
    }

    public void open()
    {
        Core.UI.currentInteractiveItem = this;
        // Marks the current click as handled, so InputScript does not also fire a short click when
        // this click's button is released.
        Core.InputScript.didInstantAction = true;
        Core.UI.hidePlayerUI();
        Core.inventoryController.itemPopup.hide();
        if (!doesNotPauseGame)
        {
            Core.pause(false, 0f);
        }
        Core.UI.closeCurrentMenuBtn.SetActive(true);

        refreshUI();
    }

    public void close()
    {
        Core.UI.closeCurrentMenuBtn.SetActive(false);
        Core.UI.currentInteractiveItem = null;
        GameObject picture = Core.UI.transform.Find("InteractiveItem").gameObject;
        // Unloads the displayed texture, so the next refreshUI loads it fresh from Resources.
        Resources.UnloadAsset(picture.GetComponent<Renderer>().material.mainTexture);
        picture.GetComponent<Renderer>().material.mainTexture = null;
        picture.SetActive(false);
        Core.UI.showPlayerUI();
        Core.unpause();
    }



    public class SaveState
    {
        public int onTriggerID;
        public int offTriggerID;
        public bool isOn;

        public SaveState()
        {
        }

        public SaveState(InteractiveItem _interactiveItem)
        {
            isOn = _interactiveItem.isOn;
            if (_interactiveItem.onTrigger != null)
            {
                // A missing trigger keeps the ID at its default of 0, and loadValues resolves that
                // ID like any other.
                onTriggerID = Core.getIDFrom(_interactiveItem.onTrigger.gameObject);
            }

            if (_interactiveItem.offTrigger != null)
            {
                offTriggerID = Core.getIDFrom(_interactiveItem.offTrigger.gameObject);
            }
        }

        public void loadValues(InteractiveItem _interactiveItem)
        {
            _interactiveItem.isOn = isOn;
            _interactiveItem.onTrigger = Helpers.getComponentFromID<EventTriggers>(onTriggerID);
            _interactiveItem.offTrigger = Helpers.getComponentFromID<EventTriggers>(offTriggerID);
        }
    }
}
