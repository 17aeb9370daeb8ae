/*
 * Shows the slot 1 or slot 2 binding text of the input named after this game object, and refreshes
 * it whenever cInput raises onInputChange.
 */
using UnityEngine;

public class ControlsInput : MonoBehaviour
{

	public bool primary = false;

	void Start()
	{
		cInput.onInputChange += onInputChange;
	}

	void OnDestroy()
	{
		cInput.onInputChange -= onInputChange;
	}

	public void onInputChange()
	{
		if(primary)
		{
			GetComponent<tk2dTextMesh>().text = cInput.GetText(gameObject.name,1);
		}
		else
		{
			GetComponent<tk2dTextMesh>().text = cInput.GetText(gameObject.name,2);
		}

		GetComponent<LocalizedText>().refresh();
	}
}
