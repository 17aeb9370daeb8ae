/*
 * Fades a two-line crosshair in while the player aims a firearm and out otherwise, rotating the
 * lines to match the aim spread.
 */
using UnityEngine;

public class Crosshair : MonoBehaviour
{
    public Transform line1;
    public tk2dSprite line1Sprite;

    public Transform line2;
    public tk2dSprite line2Sprite;

    public float alpha;

    public float accuracy;    
    
    void Update()
    {
        if (Core.Player.aiming && !Core.Player.aimingReturn && alpha < 1 && Core.Player.currentItem.baseClass.isFirearm && !Core.Player.reloading) {
            // Alpha changes by 0.05 per Update call, so a full fade takes about 20 frames.
            alpha += 0.05f;
        }
        else if (alpha > 0) {
            alpha -= 0.05f;
        }

        line1Sprite.color = new Color(alpha, alpha, alpha, alpha);
        line2Sprite.color = new Color(alpha, alpha, alpha, alpha);
        
        line1.localRotation = Quaternion.Euler(new Vector3(0, 0, Core.Player.currentAim));
        // The lines rotate in opposite directions, so they open symmetrically by currentAim.
        line2.localRotation = Quaternion.Euler(new Vector3(0, 0, -Core.Player.currentAim));
    }
}
