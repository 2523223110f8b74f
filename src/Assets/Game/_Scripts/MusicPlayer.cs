/*
 * Plays one looping clip at a time on the object's AudioSource and can fade it out over real time.
 * The fading flag is shared by Play and the fade coroutine: Play clears it, so a fade that is
 * running stops at its next frame and leaves the new clip playing at full volume.
 */
using System.Collections;
using UnityEngine;

// Plays the menu and battle music on its AudioSource and fades it out. Kept over level loads.
[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : ElriNex.Singleton<MusicPlayer>
{
	public AudioClip menuMusic;
	public AudioClip battleMusic;
	public float musicVolume = 1f;

	private bool fading = false;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void StartMenuMusic()
	{
		Play(menuMusic);
	}

	public void StartBattleMusic()
	{
		Play(battleMusic);
	}

	void Play(AudioClip music)
	{
		fading = false;	// ends a fade-out that is running

		AudioSource source = GetComponent<AudioSource>();
		source.clip = music;
		source.loop = true;
		source.volume = musicVolume;
		source.Play();
	}

	public bool IsPlayingMenuMusic()
	{
		AudioSource source = GetComponent<AudioSource>();
		return source.isPlaying && source.clip == menuMusic && !fading;
	}

	public void MusicRepeatOff()
	{
		GetComponent<AudioSource>().loop = false;
	}

	public void FadeOut(float duration)
	{
		if (GetComponent<AudioSource>().isPlaying)
		{
			StartCoroutine(FadeOutRoutine(duration));
		}
	}

	IEnumerator FadeOutRoutine(float duration)
	{
		fading = true;
		AudioSource source = GetComponent<AudioSource>();
		float startVolume = source.volume;
		float startTime = Time.realtimeSinceStartup;

		// Real time keeps the fade going while the time scale is zero; with duration 2, after 1
		// second the volume is half the start volume.
		while (fading && Time.realtimeSinceStartup - startTime < duration)
		{
			source.volume = Mathf.Lerp(startVolume, 0, (Time.realtimeSinceStartup - startTime) / duration);
			yield return null;
		}

		if (!fading)
		{
			yield break;
		}

		source.Stop();
		source.volume = musicVolume;
		fading = false;
	}
}
