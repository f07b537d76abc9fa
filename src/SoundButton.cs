/*
 * Keeps the toggle in step with the sound-effects setting: Start shows the stored state, and
 * toggling stores the inverse of IsOn.
 */
using UnityEngine;

public class SoundButton : MonoBehaviour
{
	
	private tk2dUIToggleButton _toggle;
	public tk2dUIToggleButton toggle {
		get {
			if(_toggle == null) {
				_toggle = GetComponent<tk2dUIToggleButton>();
			}
			return _toggle;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		Refresh();
		
		toggle.OnToggle += (tk2dUIToggleButton obj) =>
		{
			SoundManager.Instance.sfxOff = !toggle.IsOn;
		};
	}

	public void Refresh() {
		toggle.IsOn = !SoundManager.Instance.sfxOff;
	}
}
