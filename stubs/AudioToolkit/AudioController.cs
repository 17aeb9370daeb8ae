// Stand-in for the audio toolkit's AudioController: made on first use, it plays audio items by id as AudioObjects
// (the items are the ids listed in Resources/AudioItems.json; they have no data, each lasts AudioObject.clipLength)
// and keeps the list of what plays. As in the toolkit, an id with no item plays nothing: Play warns and gives null.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class AudioItem
{
	public string Name;
}

public class AudioController : MonoBehaviour
{
	static AudioController instance;
	static readonly List<AudioObject> audioObjects = new List<AudioObject>();
	static AudioObject music;
	static HashSet<string> audioItems;
	static int playlistIndex;

	public string[] musicPlaylist = new string[0];

	static AudioController()
	{
		EngineLoop.onReset += () => { audioObjects.Clear(); music = null; playlistIndex = 0; };
	}

	public static AudioController Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("AudioController");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AudioController>();
			}
			return instance;
		}
	}

	public static AudioObject Play(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
	{
		return Play(audioID, Instance.transform, volume, delay, startTime);
	}

	public static AudioObject Play(string audioID, Vector3 worldPosition)
	{
		AudioObject ao = Play(audioID, Instance.transform);
		if (ao != null) ao.transform.position = worldPosition;
		return ao;
	}

	public static AudioObject Play(string audioID, Transform parentObj, float volume = 1f, float delay = 0f, float startTime = 0f)
	{
		if (GetAudioItem(audioID) == null)
		{
			Debug.LogWarning("Audio item with name '" + audioID + "' does not exist");
			return null;
		}
		GameObject go = new GameObject("AudioObject " + audioID);
		go.transform.SetParent(parentObj != null ? parentObj : Instance.transform, false);
		AudioObject ao = go.AddComponent<AudioObject>();
		ao.audioID = audioID;
		ao._volumeFromScriptCall = volume;
		ao.Play(delay);
		ao.audioTime = startTime;
		audioObjects.RemoveAll(a => a == null);
		audioObjects.Add(ao);
		return ao;
	}

	// Starts once playsAfter has played to its end, shifted by deltaDelay seconds.
	public static AudioObject PlayAfter(string audioID, AudioObject playsAfter, double deltaDelay = 0, float volume = 1f)
	{
		float left = playsAfter.delay + (playsAfter.clipLength - playsAfter.audioTime) / playsAfter.pitch;
		return Play(audioID, playsAfter.transform.parent, volume, Mathf.Max(0f, left + (float)deltaDelay));
	}

	public static AudioItem GetAudioItem(string audioID)
	{
		if (audioItems == null)
			audioItems = new HashSet<string>(JArray.Parse(Resources.Load<TextAsset>("AudioItems").text).Values<string>());
		return audioItems.Contains(audioID) ? new AudioItem { Name = audioID } : null;
	}

	public static AudioObject[] GetPlayingAudioObjects(bool includePausedAudio = false)
	{
		audioObjects.RemoveAll(a => a == null);
		return audioObjects.FindAll(a => a.IsPlaying()).ToArray();
	}

	public static void Stop(string audioID, float fadeOutLength = 0f)
	{
		foreach (AudioObject ao in GetPlayingAudioObjects())
			if (ao.audioID == audioID) ao.Stop(fadeOutLength);
	}

	public static void StopAll(float fadeOutLength = 0f)
	{
		foreach (AudioObject ao in GetPlayingAudioObjects()) ao.Stop(fadeOutLength);
	}

	// Plays the next id of the controller's playlist as the music (none if the playlist is empty); the next
	// follows when one has played to its end, until StopMusic.
	public static AudioObject PlayMusicPlaylist()
	{
		string[] list = Instance.musicPlaylist;
		if (list.Length == 0) return null;
		StopMusic();
		music = Play(list[playlistIndex++ % list.Length]);
		if (music != null) music.completelyPlayedDelegate = a => { if (music == a) PlayMusicPlaylist(); };
		return music;
	}

	public static void StopMusic(float fadeOut = 0f)
	{
		if (music != null && music.IsPlaying()) music.Stop(fadeOut);
		music = null;
	}
}
