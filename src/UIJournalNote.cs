using UnityEngine;

public class UIJournalNote : MonoBehaviour
{
    public bool dragging;
    public Vector2 initialPos;
    public Vector2 dragStartPos;
    public Vector2 textureBounds;
    /// <summary>
    /// This is the target the window eases toward. Each frame it covers deltaTime * 6 of the
    /// remaining gap, which is about 10% at 60 fps.
    /// </summary>
    public Vector3 destPos;
    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
    }

    private void Update()
    {
        // Check if the cursor is hovering over an interactable item.
        Ray ray = Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 2000f, 131072))
        {
            // Check if a JournalNoteButton object was hit.
            JournalNoteButton  but = hit.collider.GetComponent<JournalNoteButton> ();
            if (but != null) {

                // Show an inventory popup with a custom message.
                Core.inventoryController.itemPopup.show(but.button.text, new Vector3 (but.transform.position.x - 12, but.transform.position.y, but.transform.position.z - 8));
            } else {

                // Not hovering over a custom item. Hide the popup.
                Core.inventoryController.itemPopup.hide();
            }

            // If the item is the window background and left mouse button pressed.
            if (hit.collider.name == "Background" && Input.GetMouseButtonDown(0))
            {
                // The mouse's screen Y drives the local z axis, so the y component stores
                // localPosition.z.
                initialPos = new Vector2(transform.localPosition.x, transform.localPosition.z);
                dragStartPos = Input.mousePosition;
                dragging = true;
                // Returning here skips the rest of this frame, so a newly started drag first moves
                // the window on the next frame.
                return;
            }
        }

        // If the left mouse button is released, stop dragging.
        if (Input.GetMouseButtonUp(0))
        {
            // The release is checked outside the raycast, so dragging also ends when the cursor is
            // off every collider.
            dragging = false;
        }

        // If the left mouse button is not pressed.
        if (!Input.GetMouseButton(0))
        {
            // Do not allow the window to go past the screen vertically.
            if (_transform.localPosition.z > textureBounds.y - Screen.height + 200)
            {
                // The limits apply only while the button is up, so a drag can go past them and the
                // window eases back after release. With textureBounds.y at 800 and a 1080-pixel
                // screen, the upper limit is -80.
                destPos = new Vector3(destPos.x, destPos.y, textureBounds.y - Screen.height + 200);
            }
            if (_transform.localPosition.z < -textureBounds.y - 200)
            {
                destPos = new Vector3(destPos.x, destPos.y, -textureBounds.y - 200);
            }

            // If the journal is small enough in the X direction...
            if (textureBounds.x < 1000f)
            {
                // Do not allow the window to go past the screen horizontally.
                if (_transform.localPosition.x > Screen.width - textureBounds.x + 200)
                {
                    destPos = new Vector3(Screen.width - textureBounds.x + 200, destPos.y, destPos.z);
                }
                if (_transform.localPosition.x < textureBounds.x - 200)
                {
                    destPos = new Vector3(textureBounds.x - 200, destPos.y, destPos.z);
                }
            }
        }

        // If the window is being dragged...
        if (dragging)
        {
            // Move the window by the same amount as the mouse movement since the drag started.
            destPos = new Vector3(initialPos.x - (dragStartPos.x - Input.mousePosition.x), transform.localPosition.y, initialPos.y - (dragStartPos.y - Input.mousePosition.y));
        }

        // Ease the movement of the window.
        _transform.localPosition += (destPos - _transform.localPosition) * Core.timeKeeper.deltaTime * 6f;
    }
}
