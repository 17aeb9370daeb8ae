/*
 * Plays an object's sounds: an optional start sound chained into a loop, a loop stop followed by
 * an end sound, a switch sound, and a movement sound driven by its rigidbody's speed. Start and
 * OnEnable each play the start sequence when playOnSpawn is set and world generation has finished.
 * While the movement sound plays, a half-second coroutine alerts nearby characters if the player
 * is pushing or dragging the object.
 */
using UnityEngine;
using System.Collections;

public class ItemSounds : MonoBehaviour {

	public float movingAlertDistance = 350f;
	public float movingAlertVolume = 1f;
	public float volumeModifier = 1f;
	public bool playOnSpawn;
	/// <summary>
	/// Set by whichever of Start or OnEnable plays the spawn sound first, so it is not played
	/// twice.
	/// </summary>
	bool playedOnSpawn;
	public string switchSound;
	public string startSound;
	public string endSound;
	public string loopSound;
	/// <summary>
	/// Handle of the running loop; playStop and stopImmediately clear it, and OnEnable checks it to
	/// resume the loop.
	/// </summary>
	AudioObject loopSoundAO;
	public string movingSound;
	/// <summary>
	/// Non-null exactly while the movement sound plays; Update sets and clears it together with the
	/// checkIfMoving coroutine.
	/// </summary>
	AudioObject movingSoundAO;
	public string hitSound;
	public string destroySound;
	public AudioObject.AudioEventDelegate onLoopEnd;
	public float fadeInOverride;
	public bool is2DSound;
	public GameObject synchronizeWithSound;

	void Awake () {
	}

	void Start () {
		if(Core.worldGenFinished() && playOnSpawn && !playedOnSpawn){
			playedOnSpawn = true;
			playStart();
		}
	}

	IEnumerator checkIfMoving(){
		while(true){
			yield return new WaitForSeconds(0.5f);
			if(movingSoundAO != null){
				alertCharactersInArea();
			}
		}
	}

	public void alertCharactersInArea(){
		Item item = GetComponent<Item>();
		//only if the player is pushing it or its dragging
		if(Core.Player.touchedTransforms.Contains(transform) || (Core.Player.itemBeingDragged != null && item != null && Core.Player.itemBeingDragged == item)){
			Character.alertInArea(transform.position, movingAlertDistance, false, movingAlertVolume, false);
		}
	}


	void OnEnable () {
		if(Core.loadingGame){ // if spawning objects when loading the game, wait
			return;
		}

		if(!Core.coreStarted || !Core.worldGenFinished()){
			return;
		}

		if(playOnSpawn && !playedOnSpawn){
			playedOnSpawn = true;
			playStart();
			return;
		}

		// Resumes only when a loop handle is still held from an earlier play, meaning the loop was
		// not stopped before the object was disabled.
		if(loopSoundAO != null && loopSound != string.Empty){
			loopSoundAO = AudioController.Play(loopSound, transform, volumeModifier, 0f, getSynchronizeTime());
			if(!is2DSound && loopSoundAO && loopSoundAO.GetComponent<LoopingAudioObject>() == null){
				loopSoundAO.gameObject.AddComponent<LoopingAudioObject>();
			}
		}
	}

	/// <summary>
	/// Returns the playback time of the first AudioObject under synchronizeWithSound so this sound
	/// starts at the same point, or 0 when there is none.
	/// </summary>
	float getSynchronizeTime(){
		if(synchronizeWithSound == null){
			return 0f;
		}
		AudioObject ao = synchronizeWithSound.GetComponentInChildren<AudioObject>();
		if(ao != null){
			return ao.audioTime;
		}
		return 0f;
	}
	
	public void playStart () {
		if(transform == null){
			return;
		}
		if(!string.IsNullOrEmpty(startSound)){
			AudioObject startSoundAO = AudioController.Play(startSound, transform, volumeModifier, 0f, getSynchronizeTime());
			if(loopSound != null && loopSound != string.Empty && startSoundAO != null){
				// Queues the loop behind the start sound and hands it onLoopEnd as its
				// completely-played callback.
				loopSoundAO = AudioController.PlayAfter(loopSound, startSoundAO, -0.08, volumeModifier);
				if(loopSoundAO != null){
					loopSoundAO.completelyPlayedDelegate = onLoopEnd;
					if(!is2DSound){
						loopSoundAO.gameObject.AddComponent<LoopingAudioObject>();
					}
				}
			}
			if(startSoundAO != null && loopSoundAO != null && fadeInOverride != 0f){
				loopSoundAO.FadeIn(fadeInOverride);
			}
		}else if(!string.IsNullOrEmpty(loopSound)){
			loopSoundAO = AudioController.Play(loopSound, transform, volumeModifier, 0f, getSynchronizeTime());
			if(loopSoundAO != null){
				if(!is2DSound){
					loopSoundAO.gameObject.AddComponent<LoopingAudioObject>();
				}
				if(fadeInOverride != 0f){
					loopSoundAO.FadeIn(fadeInOverride);
				}
			}
		}
	}
	
	/// <summary>
	/// The end sound plays even when no loop was running.
	/// </summary>
	public void playStop (float stopTime = 0f) {
		if(loopSound != null && loopSound != string.Empty && loopSoundAO != null){
			loopSoundAO.Stop(stopTime);
			loopSoundAO = null;
		}
		if(endSound != null && endSound != string.Empty){
			AudioController.Play(endSound, transform, volumeModifier);
		}
	}

	public void playSwitch () {
		if(switchSound != null && switchSound != string.Empty){
			AudioController.Play(switchSound, transform, volumeModifier);
		}
	}
	
	public void stopImmediately(){
		if(loopSoundAO != null){
			loopSoundAO.Stop();
			loopSoundAO = null;
		}
	}

	void Update () {
		if(movingSound != null && movingSound != string.Empty && GetComponent<Rigidbody>() != null){
			Rigidbody body = GetComponent<Rigidbody>();
			// Starts only for an awake body moving faster than 11 or spinning faster than 0.25;
			// for example velocity 12 starts it, and dropping to 5 with little spin fades it over
			// 0.5 seconds and stops the alert coroutine.
			if(!body.IsSleeping() && (body.velocity.magnitude > 11f || body.angularVelocity.magnitude > 0.25f)){
				if(movingSoundAO == null){
					movingSoundAO = AudioController.Play(movingSound, transform, volumeModifier);
					StartCoroutine("checkIfMoving");
				}
			}else if(movingSoundAO != null){
				movingSoundAO.Stop(0.5f);
				movingSoundAO = null;
				StopCoroutine("checkIfMoving");
			}
		}
	}
}
