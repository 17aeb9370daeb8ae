/*
 * Plays a character's sounds through AudioController at its transform: footsteps chosen by the
 * character's inside flag and ground type, a fading idle loop, and one-shot sounds. playedAO holds
 * the latest one-shot, so playGrowl and playSingleInstance can stop it before starting another.
 * The idle loop lives in idleAudioObject. When no CharBase is assigned, OnEnable and OnDisable
 * start and stop the idle loop themselves, provided a player exists.
 */
using UnityEngine;

public class CharacterSounds : MonoBehaviour
{

	public bool isPlayer;
	
	public float footHitGroundSoundChance = 0.03f;
	
	public string footstepGrass;
	
	public string footstepWater;
	
	public string footstepTiles;
	
	public string footstepWood;
	
	public string idle;
	
	public float idleSoundMinInterval;
	
	public float idleSoundMaxInterval;
	
	public string idleLoop;
	
	public string curious;
	
	public string aggressive;
	
	public string defensive;
	
	public string getHitByAxe;
	
	public string growl;
	
	public string tired;
	
	public string sleeping;
	
	public string attack1;
	
	public string attack2;
	
	public string death;

	public float footstepVolume;

	private float trueVolume;

	public CharBase character;

	public AudioObject IdleAudioObject;

	public AudioObject idleAudioObject
	{
		get
		{
			return this.IdleAudioObject;
		}
		set
		{
			this.IdleAudioObject = value;
		}
	}

	public AudioObject currentlyPlayingAO;

	private RaycastHit hit;

	private void Start()
	{
	}

	private void OnEnable()
	{
		if (Core.Player == null)
		{
			return;
		}
		// Only an object with no character assigned starts its idle loop here.
		if (this.character == null)
		{
			this.playIdleLoop(this.idleLoop);
		}
	}

	private void OnDisable()
	{
		if (Core.Player == null)
		{
			return;
		}
		if (this.character == null)
		{
			this.destroySounds();
		}
	}

	public void destroySounds()
	{
		if (this.idleAudioObject != null)
		{
			this.idleAudioObject.Stop();
			this.idleAudioObject = null;
		}
	}

	public void playFootHitGround(float volumeModifier = 1f)
	{
		// Unity treats a destroyed component as null, so calls that arrive after destruction do
		// nothing; the other play methods use the same guard.
		if (this == null)
		{
			return;
		}
		// Inside, only tiles and wood make a sound. The extra wood or branches sound plays when a
		// roll from 0 to 1 exceeds 1 minus footHitGroundSoundChance, about 3 steps in 100 with the
		// default 0.03. That extra sound uses volumeModifier alone, not footstepVolume.
		if (this.character.isInside)
		{
			if (this.character.groundType == GroundType.tiles)
			{
				AudioController.Play(this.footstepTiles, this.transform, this.footstepVolume * volumeModifier, 0f, 0f);
			}
			else if (this.character.groundType == GroundType.wood)
			{
				AudioController.Play(this.footstepWood, this.transform, this.footstepVolume * volumeModifier, 0f, 0f);
				if (UnityEngine.Random.Range(0f, 1f) > 1f - this.footHitGroundSoundChance)
				{
					AudioController.Play("footsteps_wood_add", this.transform, volumeModifier, 0f, 0f);
				}
			}
		}
		else if (this.character.groundType == GroundType.water)
		{
			// An empty sound name is skipped, for water here and for grass below.
			if (this.footstepWater != string.Empty)
			{
				AudioController.Play(this.footstepWater, this.transform, this.footstepVolume * volumeModifier, 0f, 0f);
			}
		}
		else
		{
			if (this.footstepGrass != string.Empty)
			{
				AudioController.Play(this.footstepGrass, this.transform, this.footstepVolume * volumeModifier, 0f, 0f);
			}
			if (UnityEngine.Random.Range(0f, 1f) > 1f - this.footHitGroundSoundChance)
			{
				AudioController.Play("footstep_branches_add", this.transform, volumeModifier, 0f, 0f);
			}
		}
		// The player adds a clothes rustle on every step, whatever the ground.
		if (this.isPlayer)
		{
			AudioController.Play("walk_clothes_noises", this.transform, this.footstepVolume * volumeModifier, 0f, 0f);
		}
	}

	/// <summary>
	/// Running plays at twice footstepVolume. Outdoors the grass sound name is not checked for
	/// empty.
	/// </summary>
	public void playFootHitGroundRun()
	{
		if (this == null)
		{
			return;
		}
		if (this.character.isInside)
		{
			if (this.character.groundType == GroundType.tiles)
			{
				AudioController.Play(this.footstepTiles, this.transform, this.footstepVolume * 2f, 0f, 0f);
			}
			else if (this.character.groundType == GroundType.wood)
			{
				AudioController.Play(this.footstepWood, this.transform, this.footstepVolume * 2f, 0f, 0f);
				if (UnityEngine.Random.Range(0f, 1f) > 1f - this.footHitGroundSoundChance)
				{
					AudioController.Play("footsteps_wood_add", this.transform, this.footstepVolume * 2f, 0f, 0f);
				}
			}
		}
		else if (this.character.groundType == GroundType.water)
		{
			if (this.footstepWater != string.Empty)
			{
				AudioController.Play(this.footstepWater, this.transform, this.footstepVolume * 2f, 0f, 0f);
			}
		}
		else
		{
			if (UnityEngine.Random.Range(0f, 1f) > 1f - this.footHitGroundSoundChance)
			{
				AudioController.Play("footstep_branches_add", this.transform, this.footstepVolume * 2f, 0f, 0f);
			}
			AudioController.Play(this.footstepGrass, this.transform, this.footstepVolume * 2f, 0f, 0f);
		}
		if (this.isPlayer)
		{
			AudioController.Play("walk_clothes_noises", this.transform, this.footstepVolume * 2f, 0f, 0f);
		}
	}

	public void playGetHitByAxe1()
	{
		if (this == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(this.getHitByAxe))
		{
			AudioController.Play(this.getHitByAxe, this.transform);
		}
	}

	public void playGrowl()
	{
		if (this == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(this.growl))
		{
			if (this.playedAO != null && this.playedAO.IsPlaying())
			{
				this.playedAO.Stop();
			}
			this.playedAO = AudioController.Play(this.growl, this.transform);
		}
	}

	/// <summary>
	/// A null or empty name fades out the current loop over 0.5 seconds. If the name matches the
	/// playing loop's audioID, that loop keeps running. A different name fades the old loop out and
	/// starts the new one with a 0.5-second fade-in. Each new loop gets a LoopingAudioObject
	/// attached.
	/// </summary>
	public void playIdleLoop(string loopName)
	{
		if (this == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(loopName))
		{
			if (this.idleAudioObject == null)
			{
				if (loopName == string.Empty)
				{
					return;
				}
				this.idleAudioObject = AudioController.Play(loopName, this.transform);
				// The fade-in and the loop component are added only when an audio object came back
				// from the play call.
				if (this.idleAudioObject)
				{
					this.idleAudioObject.gameObject.AddComponent<LoopingAudioObject>();
					this.idleAudioObject.FadeIn(0.5f);
				}
			}
			else if (this.idleAudioObject.audioID != loopName)
			{
				this.idleAudioObject.Stop(0.5f);
				if (loopName != string.Empty)
				{
					this.idleAudioObject = AudioController.Play(loopName, this.transform);
					if (this.idleAudioObject)
					{
						this.idleAudioObject.FadeIn(0.5f);
						this.idleAudioObject.gameObject.AddComponent<LoopingAudioObject>();
					}
				}
				else
				{
					this.idleAudioObject = null;
				}
			}
		}
		else if (this.idleAudioObject != null)
		{
			this.idleAudioObject.Stop(0.5f);
			this.idleAudioObject = null;
		}
	}

	/// <summary>
	/// Stops the previous one-shot if it is still playing, so at most one sound from this method or
	/// playGrowl is tracked as playing at a time.
	/// </summary>
	public void playSingleInstance(string sound)
	{
		if (this == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(sound))
		{
			if (this.playedAO != null && this.playedAO.IsPlaying())
			{
				this.playedAO.Stop();
			}
			this.playedAO = AudioController.Play(sound, this.transform);
		}
	}

	/// <summary>
	/// Does not stop the previous sound, but it replaces playedAO, so a later playSingleInstance
	/// can only stop this newest one.
	/// </summary>
	public void play(string sound)
	{
		if (this == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(sound))
		{
			this.playedAO = AudioController.Play(sound, this.transform);
		}
	}

	public AudioObject playedAO;
}
