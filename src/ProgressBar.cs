/*
 * Shows a bar that fills over `time` seconds at the parent's position, then reports to a Player
 * and destroys itself. Start resolves the player and the layering. Update advances progress and
 * redraws through updateMe. Once progress reaches time, onCompleted notifies the player, and stop
 * clears the player's busy flags before destroying the bar.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour {
    public tk2dClippedSprite empty;
    public tk2dClippedSprite full;
    public Transform parent; // Object which the bar is should follow
    public float progress;
    public float time;
    Transform _transform;
    public Player player;
    float zPos = 100;

    void Start() {
        // If player is not assigned it is read from parent, so parent must be set or Start throws.
        if (player == null) {
            player = parent.GetComponent<Player>();
        }

        // The bar is placed on the mouse cursor so we don't want to display it above other sprites
        if (parent.GetComponent<Player>() == false) {
            gameObject.layer = parent.gameObject.layer;
            // Only direct children are moved to the parent's layer.
            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.layer = gameObject.layer;
            }
            // Non-player bars use a z offset of 30 instead of the default 100.
            zPos = 30;
        }
        _transform = transform;
        updateMe();
    }
    void updateMe() {
        // The clip fraction is progress/time, so progress 1.5 with time 3 shows the full sprite
        // half wide.
        full.clipTopRight = new Vector2(progress / time, 1f);
        full.Build();
        _transform.position = parent.position + new Vector3(0, 0, zPos);
    }
    void Update() {
        // Adds elapsed seconds, so time is measured in seconds.
        progress += 1f * Time.deltaTime;
        updateMe();
        if (progress >= time) {
            onCompleted();
        }
    }
    void onCompleted() {
        if (player == null) {
            player = parent.GetComponent<Player>();
        }
        if (player != null) {
            player.progressBarCompleted();
        }
        else {
            Debug.Log("Progress bar not attached to player!");
        }
        stop();
        return;
    }

    /// <summary>
    /// Also runs on completion; the flags are reset only when a player was found.
    /// </summary>
    public void stop() {
        if (player != null) {
            player.disarmingTrap = false;
            player.placingItem = false;
            player.crafting = false;
            player.GetComponent<Rigidbody>().constraints = player.normalConstraints;
            player.constructing = false;
        }
        if (gameObject != null) {
            Destroy(gameObject);
        }
    }
}
