/*
 * Shows a floating text message that can follow a transform, cycle through several localized
 * lines, type itself out letter by letter and close on a key press. initialize resets the
 * typewriter state and sets the lifetime of the WaitAndDie component from the text length.
 * showNextText moves to the next line and restarts that timer. Update keeps the message
 * positioned, checks the hide keys and advances the typewriter while writing is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterMessage : MonoBehaviour
{

	public tk2dTextMesh textMesh;
	
	public WaitAndDie waitAndDie;

	public Transform parentTransform;

	public bool playerMessage;

	private Transform _transform;

	public Vector3 offset;

	public float longevity;

	public List<string> texts;

	public int currentText;

	public bool pressKeyToHide;
	
	public string inputKeyToHide;
	
	public string inputKeyToHide2;

	public bool isWritingText;

	public string destWriteText;

	public int currentWriteLetter;

	public float lastTimeWrittenLetter;

	public bool writing;

	public bool timeScaleIndependent;

	public clickDelegate onLongClick;

	public bool looping;

	private void Awake()
	{
		this._transform = base.transform;
		this.onCreated();
	}

	private void OnSpawned()
	{
		this.onCreated();
	}

	private void onCreated()
	{
	}

	/// <summary>
	/// Call this after text, destWriteText and the flags are set, because the lifetime is read from
	/// textMesh.text at this point.
	/// </summary>
	public void initialize()
	{
		this.currentWriteLetter = 0;
		this.lastTimeWrittenLetter = 0f;
		if (!this.writing && this.isWritingText)
		{
			this.textMesh.Commit();
			this.textMesh.ForceBuild();
			this.writing = true;
		}
		this.longevity = this.getLongevity();
		this.waitAndDie.longevity = this.longevity;
	}

	public void showNextText()
	{
		if (this.texts.Count > 0)
		{
			this.currentText++;
			if (this.texts.Count > this.currentText)
			{
				this.textMesh.text = Language.Get(this.texts[this.currentText], "Dialogue");
				this.textMesh.Commit();
				this.waitAndDie.longevity = this.getLongevity();
				this.waitAndDie.waitForDeath();
			}
			else
			{
				if (this.looping)
				{
					this.currentText = -1;
					this.showNextText();
					return;
				}
				this.waitAndDie.onDeath();
			}
		}
	}

	public float getLongevity()
	{
		// The lifetime is one second plus the text length divided by 13, with that quotient
		// clamped to 3..100. A 26-character text gives 1+3 = 4 seconds, and a 130-character text
		// gives 1+10 = 11 seconds.
		this.longevity = 1f + Mathf.Clamp((float)this.textMesh.text.Length / 13f, 3f, 100f);
		return this.longevity;
	}

	private void Update()
	{
		if (this.parentTransform != null && !this.playerMessage)
		{
			if (!base.GetComponent<Renderer>().enabled)
			{
				base.GetComponent<Renderer>().enabled = true;
			}
			this._transform.position = this.parentTransform.position + this.offset;
		}
		if (this.inputKeyToHide != string.Empty)
		{
			// When a second key is set, it acts as a held modifier: the message closes only if the
			// first key is pressed while the second is down.
			if (this.inputKeyToHide2 != string.Empty)
			{
				if (cInput.GetKey(this.inputKeyToHide2) && cInput.GetKeyDown(this.inputKeyToHide))
				{
					this.waitAndDie.onDeath();
				}
			}
			else if (cInput.GetKeyDown(this.inputKeyToHide))
			{
				this.waitAndDie.onDeath();
			}
		}
		if (this.writing)
		{
			// A zero timestamp marks the first tick after initialize, so the old text is cleared
			// before typing starts.
			if (this.lastTimeWrittenLetter == 0f)
			{
				this.textMesh.text = string.Empty;
			}
			// Adds at most one letter per frame, and only after 0.02 seconds have passed. Using
			// realtimeSinceStartup lets typing continue while the time scale is zero.
			if ((!this.timeScaleIndependent && Time.time - this.lastTimeWrittenLetter > 0.02f) || (this.timeScaleIndependent && Time.realtimeSinceStartup - this.lastTimeWrittenLetter > 0.02f))
			{
				if (this.timeScaleIndependent)
				{
					this.lastTimeWrittenLetter = Time.realtimeSinceStartup;
				}
				else
				{
					this.lastTimeWrittenLetter = Time.time;
				}
				this.currentWriteLetter++;
				// writing stops one tick after the whole text has been shown.
				if (this.currentWriteLetter > this.destWriteText.Length)
				{
					this.onFinishWriting();
				}
				else
				{
					this.textMesh.text = this.destWriteText.Substring(0, this.currentWriteLetter);
					base.GetComponent<Renderer>().enabled = true;
				}
			}
		}
	}

	private void onFinishWriting()
	{
		this.writing = false;
	}
}
