using UnityEngine;

/// <summary>
/// Marks the AudioSource beside it as music, muted by SoundManager.bgmOff.
/// </summary>
public class AutoBGM : MonoBehaviour
{
	void Start()
	{
		audio.mute = SoundManager.Instance.bgmOff;
	}
}

/// <summary>
/// Marks the AudioSource beside it as sound effects, muted by SoundManager.sfxOff.
/// </summary>
public class AutoSFX : MonoBehaviour
{
	void Start()
	{
		audio.mute = SoundManager.Instance.sfxOff;
	}
}
