/*
 * Plays a dream-change cutscene. transition stops and fades other audio, starts each listed audio
 * item, loads any video onto the UI overlay, then schedules onFinishedVideo after the video length
 * or durationOverride. onFinishedVideo ends or switches the dream, or starts preparing a new one;
 * skip calls it early when allowed, and isPlaying keeps it from running twice. onLoaded later
 * fades the overlay and audio out, and onFadedOut unloads the video texture.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class DreamTransition : MonoBehaviour {

	/// <summary>
	/// Longest fadeIn among the transition objects; on first play onFadedIn is scheduled after it.
	/// It is only raised, never lowered.
	/// </summary>
	float totalFadeIn;
	public float fadeAllAudioTime;
	/// <summary>
	/// When not 0 it replaces the video length as the wait before onFinishedVideo.
	/// </summary>
	public float durationOverride;
	public List<TransitionObject> transitionObjects;
	public bool isPlaying;
	public bool skippable;

	void Start () {
	}

	public void transition () {
		isPlaying = true;
		Core.dreams.currentTransition = this;

		AudioController.StopAll(fadeAllAudioTime);

		Core.Controller.fadeNonPlayerAudio (true, 2f);

		Core.Player.closePopups ();

		for (int i=0; i<transitionObjects.Count; i++) {
			if (transitionObjects[i].fadeIn > totalFadeIn) {
				totalFadeIn = transitionObjects[i].fadeIn;		
			}
		}
		
		
		MovieTexture movie = null;
		for (int i=0; i < transitionObjects.Count; i++) {
			
			TransitionObject tobj = transitionObjects[i];
			if (tobj.type == TransitionObject.Type.Audio) {
				AudioController.Play (tobj.audioItemName);
			} else if (tobj.type == TransitionObject.Type.Video) {
				string videoName = "Video/" + tobj.videoName;
				Renderer videoRenderer = Core.UI.videoOverlay.GetComponent<Renderer>();


				// Localized clips are looked up as the base name plus "_" and the stored
				// LanguageCode.
				if (tobj.localizedVideo) {
					videoName += "_" + PlayerPrefs.GetString("LanguageCode");
				}
				
				
				// If loading fails, movie stays null and duration is 0 unless durationOverride is
				// set; with several videos the last one loaded sets the duration.
				MovieTexture mov = (MovieTexture)Resources.Load (videoName, typeof(MovieTexture));
				if (mov != null) {
					videoRenderer.material.mainTexture = mov;
					movie = videoRenderer.material.mainTexture as MovieTexture;
					if (movie != null) movie.Play ();
				}

				
				if (tobj.fadeIn > 0f) {
					videoRenderer.material.color = new Color (1f, 1f, 1f, 0f);
					videoRenderer.material.DOFade (1f, tobj.fadeIn).SetUpdate(true);
				} else {
					videoRenderer.material.color = new Color (1f, 1f, 1f, 1f);
				}
				
				Core.UI.videoOverlay.gameObject.SetActive (true);
				
				
			}
		}

		float duration = 0f;
		if (movie != null) duration = movie.duration;
		if (durationOverride != 0) duration = durationOverride;
		Core.Controller.Invoke (onFinishedVideo, duration,false);
		
		
		if (Core.Player.firstPlay) {
			Core.Controller.Invoke (onFadedIn, totalFadeIn,false);
		}
	}
	
	/// <summary>
	/// Pauses the game once faded in; while dreaming it also hides an open item inventory and
	/// destroys the dream location after 4 seconds.
	/// </summary>
	void onFadedIn () {
		if (Core.dreams.dreaming) {
			if (Core.Player != null && Core.Player.openedItemInventory != null)
				Core.Player.openedItemInventory.hide ();
			if (Core.dreams.dreamLocation != null && Core.dreams.dreamLocation.gameObject != null)
				Destroy (Core.dreams.dreamLocation.gameObject, 4f);
		}
		Core.pause (true);
		
	}
	
	public void skip () {
		if (skippable) {
			onFinishedVideo();
		}
	}
	
	/// <summary>
	/// isPlaying is cleared first, so a skip followed by the scheduled call runs this only once.
	/// </summary>
	void onFinishedVideo () {
		if (isPlaying) {
			isPlaying = false;
			Core.unpause ();
			
			Core.Player.resetState ();
			
			if (Core.dreams.dreaming) {
				if (!Core.dreams.wantToSwitchDream())
					Core.dreams.endDreaming ();
				
				Core.dreams.onActivatedLocation ();
			} else {
				Core.dreams.StartCoroutine (Core.dreams.prepareDream (string.Empty,0));
			}
		}
	}
	
	public void onLoaded () {
		// Skipped only while random generation is on and the intro is playing.
		if ( ! Core.randomGeneration || ! Core.WorldGenerator.playingIntro) {
			Core.forbidInputs = false;
			
			Core.Controller.fadeNonPlayerAudio (false, 2f);
			for (int i=0; i < transitionObjects.Count; i++) {
			
				if (transitionObjects[i] != null) {
					TransitionObject obj = transitionObjects[i];
					
					if (obj.type == TransitionObject.Type.Video) {
						// Video fade-out starts 0.3 seconds later and calls onFadedOut when done;
						// audio with a negative fadeOut keeps playing.
						Core.Controller.Invoke (() => Core.UI.videoOverlay.GetComponent<Renderer>().material.DOFade(0f, obj.fadeOut).SetUpdate(true).OnComplete(onFadedOut) , 0.3f, true);
				
					}

					if (obj.type == TransitionObject.Type.Audio && obj.fadeOut >= 0f) {
						AudioController.Stop (obj.audioItemName, obj.fadeOut);
					}
				}
			}
		}
	}

	void onFadedOut () {
		// Unloads the clip and clears the overlay so the next transition starts with no texture.
		Resources.UnloadAsset(Core.UI.videoOverlay.GetComponent<Renderer>().material.mainTexture);
		Core.UI.videoOverlay.GetComponent<Renderer>().material.mainTexture = null;
		Core.UI.videoOverlay.gameObject.SetActive (false);
		
	}

	[System.Serializable]
	public class TransitionObject {
		public Type type;
		public float fadeIn;
		public float fadeOut;
		public float delay;
		public string audioItemName;
		public string videoName;
		public bool localizedVideo;

		public enum Type {
			Audio = 0,
			Video = 100
		}
	}
}
