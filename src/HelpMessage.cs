/*
 * Shows an on-screen hint that fades in and sits below its text, then fades out and destroys
 * itself when its lifetime expires or its key is pressed.
 */
using UnityEngine;
using DG.Tweening;

public class HelpMessage : MonoBehaviour
{
	public ActionToDisable actionToDisable;
	public enum ActionToDisable
	{
		none = 0,
		attack = 1,
		jump = 2,
		openContextMenu = 3,
		accessInventory = 4,
		refillGenerator = 5,
		transferItem = 10,
		run = 15
	}

	public tk2dTextMesh textMesh;
	public tk2dSprite background;
	public tk2dSprite radial;
	public float longevity;
	private bool hiding;
	private float timeCreated;

	public string keyToHide;

	private void Awake()
	{
		textMesh.color = new Color(1, 1, 1, 0);
		background.color = new Color(1, 1, 1, 0);
		radial.color = new Color(1, 1, 1, 0);
		// All parts start transparent and fade to opaque over one second.
		Core.tweenColorInChildren(gameObject, new Color(1, 1, 1, 1), 1.0f);
	}

	private void Start()
	{

		float size = textMesh.GetComponent<Renderer>().bounds.extents.z * 2;
		PositionMe positionMe = background.GetComponent<PositionMe>();
		// The background sits below the text, offset by the text's full z depth plus 40.
		positionMe.offset = new Vector2(0, -size - 40);
		positionMe.init();

		timeCreated = Time.time;
	}

	private void Update()
	{
		if (!hiding)
		{
			// A longevity of zero or less never times out.
			if (longevity > 0)
			{
				if (Time.time - timeCreated > longevity)
				{
					hide();
				}
			}

			if (keyToHide != string.Empty)
			{
				if (cInput.GetKeyDown(keyToHide))
				{
					hide();
				}
			}
		}
	}

	private void tryToDisable(ActionToDisable _actionToDisable)
	{
		if (actionToDisable == _actionToDisable)
		{
			hide();
		}
	}

	public void hide()
	{
		hiding = true;
		Core.helpMessage = null;
		Core.tweenColorInChildren(gameObject, new Color(1, 1, 1, 0), 1.0f);
		// Destruction waits the same one second that the fade-out tween takes.
		Invoke("onTweened", 1.0f);
	}

	void onTweened()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{

	}


}
