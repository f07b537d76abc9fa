/*
 * Saves the sound-effect and music mute flags to a file and applies them to the AudioSource of
 * each AutoSFX and AutoBGM in the scene. Awake loads the file before the first Refresh, and
 * setting either flag saves at once and reapplies.
 */
using UnityEngine;
using Lanroro;

[System.Serializable]
public class SoundSetting {
	public bool sfxOff;
	public bool bgmOff;
}


public class SoundManager : SingletonAuto<SoundManager> {

	public static FastSecurityFile<SoundSetting> file;
	
	
	
	public bool sfxOff {
		get {
			return file.content.sfxOff;
		}
		
		set {
			file.content.sfxOff = value;
			file.Save();
			
			Refresh();
		}
	}
	
	
	public bool bgmOff {
		get {
			return file.content.bgmOff;
		}
		
		set {
			file.content.bgmOff = value;
			file.Save();
			
			Refresh();
		}
	}


	void Awake () {
		file = new FastSecurityFile<SoundSetting>("soundsettings.bin");
		
		Refresh();
	}
	
	public void Refresh()
	{
		// Only objects present at the time of the call are muted; ones created later keep their
		// own state until the next Refresh.
		AutoBGM[] bgms = FindObjectsOfType(typeof(AutoBGM)) as AutoBGM[];
		foreach(AutoBGM bgm in bgms) {
			bgm.audio.mute = bgmOff;
		}
		
		AutoSFX[] sfxs = FindObjectsOfType(typeof(AutoSFX)) as AutoSFX[];
		foreach(AutoSFX sfx in sfxs) {
			sfx.audio.mute = sfxOff;
		}
	}
}
