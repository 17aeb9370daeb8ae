/*
 * Places an object at a screen anchor by mapping screen x to world x and screen y to world z while
 * keeping its height. It can then shift the object by its mesh size and scale it to cover the
 * screen. init does all the work and runs on Start, on enable, on pool spawn and on each screen
 * size change. It rebuilds any tk2d sprite or text mesh and finishes by reinitializing an attached
 * ParallaxUI.
 */
using UnityEngine;

public class PositionMe : MonoBehaviour {
	public bool fitToScreen;
	public bool disableInLevelingMenu;
	public ScreenAnchor screenAnchor;
	public Vector2 offset;
	public bool accountForSize;
	public bool flipZ;

	float sizeX, sizeY;
	MeshFilter meshFilter;

	/// <summary>
	/// Subscribed in Awake and again on each spawn, and unsubscribed in both OnDestroy and OnDespawned
	/// so pooled instances don't leak handlers.
	/// </summary>
	void Awake(){
		if(Core.Controller != null)
			Core.Controller.onScreenSizeChanged += onScreenSizeChanged;
	}

	// Use this for initialization
	void Start () {
		init();
	}
	
	void OnSpawned(){
		if(Core.Controller != null){
			Core.Controller.onScreenSizeChanged -= onScreenSizeChanged;
			Core.Controller.onScreenSizeChanged += onScreenSizeChanged;
		}
		init();
	}

	void OnEnable(){
		init();
	}

	void OnDestroy(){
		if(Core.Controller != null)
			Core.Controller.onScreenSizeChanged -= onScreenSizeChanged;
	}

	void OnDespawned(){
		if(Core.Controller != null)
			Core.Controller.onScreenSizeChanged -= onScreenSizeChanged;
	}

	void onScreenSizeChanged(){
		// A disabled instance waits for OnEnable, which calls init anyway.
		if(enabled)
			init();
	}

	public void init(){
		if(disableInLevelingMenu){
			if(Core.Player.inLevelingMenu || Core.Player.inShop)
				return;
		}



		sizeX = 0;
		sizeY = 0;
		meshFilter = GetComponent<MeshFilter>();
		tk2dTextMesh tm = GetComponent<tk2dTextMesh>();
		tk2dBaseSprite bs = GetComponent<tk2dBaseSprite>();

		// Size comes from the mesh bounds only when there is no text mesh; otherwise it stays 0.
		if(tm == null && meshFilter != null){
			Bounds meshBounds = meshFilter.mesh.bounds;
			sizeX = meshBounds.size.x;
			sizeY = meshBounds.size.y;
		}

		if(bs != null)
			bs.ForceBuild();
		if(tm != null)
			tm.ForceBuild();

		int zFlip = 1;
		if(flipZ)
			zFlip = -1;

		Vector2 screenPos = Vector2.zero;
		Vector3 sizeOffset = Vector2.zero;
		switch(screenAnchor){
			case ScreenAnchor.UpperLeft:
				screenPos = new Vector2(0, Screen.height);
				break;
			case ScreenAnchor.UpperCenter:
				// This is integer division: a screen 1365 pixels wide gives a centre of 682.
				screenPos = new Vector2(Screen.width/2, Screen.height);
				break;
			case ScreenAnchor.UpperRight:
				screenPos = new Vector2(Screen.width, Screen.height);
				// UpperRight is the only anchor with a size offset, applied only when
				// accountForSize is set. A mesh 100 wide and 40 high shifts by -50 in x and -20 in
				// z.
				sizeOffset = new Vector3(-sizeX/2, 0, -sizeY/2);
				break;
			case ScreenAnchor.MiddleLeft:
				screenPos = new Vector2(0, Screen.height/2);
				break;
			case ScreenAnchor.MiddleCenter:
				// Only MiddleCenter uses flipZ; with it set, z becomes minus half the screen
				// height.
				screenPos = new Vector2(Screen.width/2, zFlip*Screen.height/2);
				break;
			case ScreenAnchor.MiddleRight:
				screenPos = new Vector2(Screen.width, Screen.height/2);
				break;
			case ScreenAnchor.LowerLeft:
				screenPos = new Vector2(0, 0);
				break;
			case ScreenAnchor.LowerCenter:
				screenPos = new Vector2(Screen.width/2, 0);
				break;
			case ScreenAnchor.LowerRight:
				screenPos = new Vector2(Screen.width, 0);
				break;
		}
		// When the object has a parent, its height is the parent's world y plus its local y;
		// otherwise it is the local y alone.
		if(transform.parent != null)
			transform.position = new Vector3(screenPos.x + offset.x, transform.parent.position.y+transform.localPosition.y, screenPos.y + offset.y);
		else
			transform.position = new Vector3(screenPos.x + offset.x, transform.localPosition.y, screenPos.y + offset.y);

		if(accountForSize)
			transform.position += sizeOffset;

		if (fitToScreen) {
			if(!GetComponent<tk2dBaseSprite>()){
				// Example: a 1920 by 1080 screen at scale 1 gives 108.4 and 192.4. The larger
				// factor is used so the object covers both dimensions, then truncated, here to
				// 192.
				float heightScale = (Screen.height+4)/transform.localScale.z/10;
				float widthScale = (Screen.width+4)/transform.localScale.x/10;
				if(widthScale < heightScale)
					transform.localScale *= heightScale;
				else
					transform.localScale *= widthScale;

				//scale rounding to prevent jittering
				transform.localScale = new Vector3((int)transform.localScale.x, (int)transform.localScale.y, (int)transform.localScale.z);
			}else{
				float heightScale = Screen.height/sizeY;
				float widthScale = Screen.width/sizeX;
				if(widthScale < heightScale)
					transform.localScale = new Vector3(heightScale,heightScale,heightScale);
				else
					transform.localScale = new Vector3(widthScale,widthScale,widthScale);
			}
			// Renderer.material gives this object its own material instance, which receives the
			// screen size in x and y.
			GetComponent<Renderer>().material.SetVector("imageSize", new Vector4(Screen.width, Screen.height));
		}
		ParallaxUI pui = GetComponent<ParallaxUI>();
		if(pui)
			pui.initialize();
	}
}
