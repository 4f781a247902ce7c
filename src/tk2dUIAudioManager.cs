/*
 * Keeps one manager reachable through Instance, which finds an existing one or creates a
 * GameObject with the component. Awake removes duplicate components and gives the survivor an
 * AudioSource that doesn't play on awake. OnDestroy clears the static field so that the next
 * access finds or builds another manager.
 */
using UnityEngine;

/// <summary>
/// Plays the UI's sounds (tk2dUISoundItem) through one AudioSource, made on first use.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUIAudioManager")]
public class tk2dUIAudioManager : MonoBehaviour
{
	private static tk2dUIAudioManager instance;

	private AudioSource audioSrc;

	public static tk2dUIAudioManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(tk2dUIAudioManager)) as tk2dUIAudioManager;
				if (instance == null)
				{
					instance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
				}
			}
			return instance;
		}
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			// Destroy(this) removes only the duplicate component, not its GameObject.
			Destroy(this);
			return;
		}
		audioSrc = GetComponent<AudioSource>();
		if (audioSrc == null)
		{
			audioSrc = gameObject.AddComponent<AudioSource>();
			audioSrc.playOnAwake = false;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Play(AudioClip clip)
	{
		if (clip != null)
		{
			// PlayOneShot lets several clips overlap on the one source.
			audioSrc.PlayOneShot(clip);
		}
	}
}
