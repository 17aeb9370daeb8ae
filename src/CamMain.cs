/*
 * Drives a top-down camera that follows the player and leads toward the mouse cursor, and owns the
 * off-screen render textures that the lighting, fog-of-war and mask shaders read as global
 * textures. Awake and Start set camera colors, the downward rotation, the render targets and the
 * ambient palette. FixedUpdate then computes a destination each step, eases toward it, adds any
 * active shake and snaps to whole units. The shake state written by shake() is read and cleared
 * only inside FixedUpdate. With ExecuteInEditMode the lifecycle methods also run in the editor, so
 * play-only work is guarded by Application.isPlaying.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CamMain : MonoBehaviour
{
	public Transform _transform;
	public Vector3 center; // center of the shaking will not change, (nor any other components) it is the calculated position of the player
	/// <summary>
	/// Fixed world height the camera is placed at on every physics step, whatever the target's own
	/// height.
	/// </summary>
	public int cameraHeight = 28;
	public float transitionDuration = 52.5f;
	/// <summary>
	/// Divisor for the easing step in FixedUpdate; larger values make the camera trail further
	/// behind its destination.
	/// </summary>
	public float smoothAmount = 15f;

	private Vector3 destPosition;
	private Vector3 offset;

	//shaking params
	private bool shaking = false;
	private float timeStartedShaking;
	private float shakeDuration;
	private float shakeStrength;
	private Vector3 shakeOffset; // with the shake, the center will not change, only the camera's actual position will

	public Texture2D cloudTex;

	public List<AmbientColor> ambientColors;

	private Camera _camera;

	public Camera FOVCam;
	public Camera AmbientCam;
	public Camera LightCam;
	public Camera LightningCam;
	public Camera TopMaskCam;
	private RenderTexture TopMaskRT;
	private RenderTexture FOVRT;
	private RenderTexture AmbientRT;
	private RenderTexture LightRT;
	private RenderTexture LightningRT;

	/// <summary>
	/// Base divisor for the mouse lead; after zoom it is clamped to the range 1 to 10.
	/// </summary>
	public float seeDistance = 1.5f;

	private double lastTimeMoved;

	private bool isEditorColors = false;

	public Texture2D defaultAmplifyColorLutTexture;
	public float grayscaleIntensity = 0.4f;

	private void Awake()
	{
		// Cached here so setEditorColors can render this camera by hand.
		_camera = GetComponent<Camera>();
		if (Application.isPlaying) 
		{
			setPlayColors();
		}
		
		// Published in Awake, before Start, so the cloud texture is set before the first frame
		// renders.
		Shader.SetGlobalTexture( "_Clouds", cloudTex );
	}


	private void Start () 
	{
		// A 90 degree pitch makes the camera look straight down, so world X and Z map to screen X
		// and Y.
		transform.eulerAngles = new Vector3(90,0,0);
		_transform = transform;
		setRenderTargets();
		setAmbientColors();
		
	}

	/// <summary>
	/// Creates five screen-sized textures with 16-bit depth, binds each to its camera and exposes
	/// them to shaders under global names. They keep the screen size read here until this is called
	/// again.
	/// </summary>
	public void setRenderTargets()
	{
		int _screenwidth = Screen.width;
		int _screenheight = Screen.height;
		
		
		//TopMask
		TopMaskRT = new RenderTexture(_screenwidth,_screenheight,16);
		TopMaskCam.targetTexture = TopMaskRT;
		
		//FOV SETUP
		FOVRT = new RenderTexture(_screenwidth,_screenheight,16);
		FOVCam.targetTexture = FOVRT;
		
		//AMBIENT LIGHT SETUP
		AmbientRT = new RenderTexture(_screenwidth,_screenheight,16);
		AmbientCam.targetTexture = AmbientRT;
		
		//DIRECT LIGHT SETUP
		LightRT = new RenderTexture(_screenwidth,_screenheight,16);
		LightCam.targetTexture = LightRT;
		
		LightningRT = new RenderTexture(_screenwidth,_screenheight,16);
		LightningCam.targetTexture = LightningRT;
		
		Shader.SetGlobalTexture( "_Ambient", AmbientRT );
		Shader.SetGlobalTexture( "_Light", LightRT );
		Shader.SetGlobalTexture( "_Lightning", LightningRT );
		
		Shader.SetGlobalTexture( "_FOVmask", FOVRT );
		Shader.SetGlobalTexture( "_TopMask", TopMaskRT );

		Shader.SetGlobalFloat("_grayscaleIntensity", grayscaleIntensity);
	}

	private void setPlayColors()
	{
		FOVCam.backgroundColor = new Color(0,0,0,0);
		LightCam.backgroundColor = new Color(0,0,0,0);
		
		// In play mode the ambient camera draws only layer 18 and the light camera only layer 8.
		AmbientCam.cullingMask = 1<<18;
		LightCam.cullingMask = 1<<8;
		isEditorColors = false;
	}

	/// <summary>
	/// Empty culling masks leave only background colors, and the three manual Render calls refresh
	/// the textures at once, which matters in edit mode where frames are not rendered continuously.
	/// </summary>
	public void setEditorColors()
	{
		FOVCam.backgroundColor = new Color(1,1,1,1);
		LightCam.backgroundColor = new Color(0,0,0,0);
		
		AmbientCam.backgroundColor = new Color(0.7f,0.7f,0.7f,0.8f);
		AmbientCam.cullingMask = 0;
		LightCam.cullingMask = 0;
		
		AmbientCam.Render();
		LightCam.Render();
		_camera.Render();
		isEditorColors = true;
	}


	private void Update () 
	{

		if (Application.isPlaying)
		{
			// Center keeps the camera's ground position with height dropped to zero.
			center = new Vector3( _transform.position.x, 0, _transform.position.z);
		}

	}

	private void OnApplicationPause(bool pauseStatus)
	{

	}

	private void OnApplicationQuit()
	{

		DestroyImmediate(TopMaskRT);
		TopMaskRT = null;
		TopMaskCam.targetTexture = TopMaskRT;
		
		DestroyImmediate(FOVRT);
		FOVRT = null;
		FOVCam.targetTexture = FOVRT;
		
		DestroyImmediate(AmbientRT);
		AmbientRT = null;
		AmbientCam.targetTexture = AmbientRT;
		
		DestroyImmediate(LightRT);
		LightRT = null;
		LightCam.targetTexture = LightRT;
		
		DestroyImmediate(LightningRT);
		LightningRT = null;
		LightningCam.targetTexture = LightningRT;
		
		Resources.UnloadUnusedAssets();

	}

	public void setAmbientColors()
	{
		if(!Core.Controller)
			return;
			
		if( Core.Controller.isHardNight )
		{	
			// The palette list is copied, then shared by reference with Core.AmbientColors, so
			// both point at the same list.
			ambientColors = new List<AmbientColor>((Resources.Load("AmbientColors/hardNight") as GameObject).GetComponent<AmbientColors>().ambientColors);
		}
		else
		{
			ambientColors = new List<AmbientColor>((Resources.Load("AmbientColors/normalNight") as GameObject).GetComponent<AmbientColors>().ambientColors);
		}
		
		Core.AmbientColors = ambientColors;

	}

	private void FixedUpdate()
	{

		if(Core.mainMenu)
		{
			return;
		}
			
			if (Application.isPlaying)
			{
				center = new Vector3( _transform.position.x, 0, _transform.position.z);
				
				// Zoom shrinks the lead divisor. With seeDistance 1.5 and zoom 2 the result is
				// 0.75, which the clamp raises to 1.
				float dampFactor = seeDistance;
				if(!InvItemClass.isNull(Core.Player.currentItem) && Core.Player.currentItem.baseClass.zoom > 0 && Core.Player.aiming && !Core.Player.aimingReturn && !Core.Player.reloading)
				{
					dampFactor /= Core.Player.currentItem.baseClass.zoom;
				}
				dampFactor = Mathf.Clamp(dampFactor,1f,10f);
			
				// While a menu, the inventory or an interaction is open, or the player is dying,
				// dead or ending sleep, the camera centers on the opened container or the player
				// and ignores the mouse.
				if(Core.Player.inMenu() || Core.Inventory.open || Core.Player.itemInteractingWith != null || Core.Player.dying || !Core.Player.alive || Core.Player.endingSleep)
				{
					if(Core.Player.openedItemInventory != null)
					{
						destPosition = new Vector3(Core.Player.openedItemInventory.transform.position.x,cameraHeight,Core.Player.openedItemInventory.transform.position.z);
					}
					else
					{
						destPosition = new Vector3(Core.Player._transform.position.x,cameraHeight,Core.Player._transform.position.z);
					}
				}
				else
				{
					// The lead is the mouse offset from the screen center divided by dampFactor.
					// With width 1920, dampFactor 1.5 and mouse x 1440, x is 1440/1.5 minus
					// 1920/1.5/2, which is 960 minus 640, so 320 units right of the player.
					destPosition = new Vector3(Core.Player._transform.position.x + Mathf.Clamp(Input.mousePosition.x,-Screen.width,Screen.width) / dampFactor - Screen.width / dampFactor/2,cameraHeight,Core.Player._transform.position.z + Mathf.Clamp(Input.mousePosition.y,-Screen.height,Screen.height) / dampFactor - Screen.height / dampFactor/2) ;
				}
					
		
				// Each step moves one smoothAmount-th of the remaining gap, so the camera eases
				// in. With smoothAmount 15 and a 30 unit gap, the first step is 2 units. While the
				// gap is a unit or more, a step is at least one unit, so the rounding below cannot
				// swallow it and the camera settles within a unit of the target.
				if(_transform.position.x >= destPosition.x)
				{
					offset = new Vector3(-Mathf.Max((_transform.position.x - destPosition.x)/smoothAmount, Mathf.Clamp01(Mathf.FloorToInt(_transform.position.x - destPosition.x))),0,offset.z);
				}
				else
				{
					offset = new Vector3(Mathf.Max((destPosition.x - _transform.position.x)/smoothAmount, Mathf.Clamp01(Mathf.FloorToInt(destPosition.x - _transform.position.x))),0,offset.z);
				}
				
				if(_transform.position.z >= destPosition.z)
				{
					offset = new Vector3(offset.x,0,-Mathf.Max((_transform.position.z - destPosition.z)/smoothAmount, Mathf.Clamp01(Mathf.FloorToInt(_transform.position.z - destPosition.z))));
				}
				else
				{
					offset = new Vector3(offset.x,0,Mathf.Max((destPosition.z - _transform.position.z)/smoothAmount, Mathf.Clamp01(Mathf.FloorToInt(destPosition.z - _transform.position.z))));
				}
				
				
				//SHAKING
				if(shaking)
				{
					if(Time.time - timeStartedShaking <= shakeDuration)
					{
						// Each step picks a new random offset of up to shakeStrength on X and Z.
						// It is added after the easing offset is computed, so the next step's gap
						// includes it and easing pulls the camera back.
						shakeOffset = shakeStrength*new Vector3(Random.Range(-1f,1f),0,Random.Range(-1f,1f));
					}
					else
					{
						shaking = false;
						shakeDuration = 0;
						shakeStrength = 0;
					}
					
					_transform.position += shakeOffset;
				}
				
				// Rounding snaps the camera to the nearest whole unit, so 2.7 becomes 3 and -2.7
				// becomes -3.
				_transform.position = new Vector3(RoundToNearestPixel(_transform.position.x + offset.x),RoundToNearestPixel(cameraHeight),RoundToNearestPixel(_transform.position.z + offset.z));
				
			}
	}

	/// <summary>
	/// Calling again mid-shake restarts the timer and replaces duration and strength rather than
	/// adding to them.
	/// </summary>
	public void shake(float time, float strength)
	{
	//CORRECT WORKING SHAKE. DO NOT CHANGE

	// Camera wont be messed up while shaking.

		shaking = true;
		timeStartedShaking = Time.time;
		shakeDuration = time;
		shakeStrength = strength;
	}



		/// <summary>
		/// Rounds to the nearest whole unit.
		/// </summary>
		public float RoundToNearestPixel(float unityUnits)
		{
			// Mathf.RoundToInt sends exact halves to the even integer, so 2.5 gives 2 and 3.5
			// gives 4.
			return Mathf.RoundToInt(unityUnits);
		}
}
