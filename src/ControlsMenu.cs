/*
 * Builds the controls screen. populate adds one row per cInput entry: a name label, a primary
 * input label and a secondary input label, whose Buttons call changeKeyPrimary and
 * changeKeySecondary. Start then places the slider and sets the relative-controls label, and
 * refresh re-reads every input label.
 */
using UnityEngine;

public class ControlsMenu : MonoBehaviour {

	public Button Button;
	public bool populated = false;
	public GameObject inputs;
	public float controlsYSize;
	public ControlsSlider controlsSlider;
	public tk2dTextMesh relativeControlsBtn;

	void Start()
	{
		populate ();
		// positionButton subtracts the slider's z from this value and clamps the result to the
		// track.
		controlsSlider.positionButton(1587);
		refreshRelativeControlsText();
	}

	void OnEnable () {
		Button.rollover();
		Button.selected = true;
	}

	void OnDisable () {
		Button.selected = false;
		Button.rollout();
	}

	public void refreshRelativeControlsText()
	{
		// GetInt returns 0 when the key is missing, so an unset preference shows No.
		if(PlayerPrefs.GetInt("RelativeControls")==1)
		{
			relativeControlsBtn.text = Language.Get("Yes","UI");	
		}
		else
		{
			relativeControlsBtn.text = Language.Get("No","UI");	
		}
	}

	public void refresh()
	{
		for(int i=0; i<inputs.transform.childCount; i++)
		{
			ControlsInput input = inputs.transform.GetChild(i).GetComponent<ControlsInput>();
			// Children without a ControlsInput are skipped.
			if(input)
			{
				input.onInputChange();
			}
		}
	}

	public void scroll(float direction)
	{
		if(gameObject.activeInHierarchy)
		controlsSlider.positionButtonDirection(direction);
	}

	public void populate()
	{
		if(populated)
		{
			return;
		}

		for(int i=0; i<cInput.length; i++)
		{
			// Rows step 32 units down local z per index, so row 2 sits at z = -64.
			tk2dTextMesh nameMes = Core.AddPrefab("UI/MainMenu/controls_name", new Vector3(-60, 0,-i*32), Quaternion.Euler(90,0,0),inputs).GetComponent<tk2dTextMesh>();
			string name = cInput.GetText(i,0);
			nameMes.text = name;
			nameMes.name = name;

			tk2dTextMesh input = Core.AddPrefab("UI/MainMenu/controls_input", new Vector3(-30, 0,-i*32), Quaternion.Euler(90,0,0),inputs).GetComponent<tk2dTextMesh>();
			input.text = cInput.GetText(i,1);
			// Input labels take the action's name, because ControlsInput looks up its binding by
			// gameObject.name.
			input.name = name;
			input.GetComponent<ControlsInput>().primary = true;
			input.gameObject.GetComponent<Button>().function = "changeKeyPrimary";

			tk2dTextMesh input2 = Core.AddPrefab("UI/MainMenu/controls_input", new Vector3(150,0,-i*32), Quaternion.Euler(90,0,0),inputs).GetComponent<tk2dTextMesh>();
			input2.text = cInput.GetText(i,2);
			input2.name = name;
			// This label keeps primary false, so it shows slot 2.
			input2.gameObject.GetComponent<Button>().function = "changeKeySecondary";
		}

		controlsYSize = cInput.length*48;

	}
}
