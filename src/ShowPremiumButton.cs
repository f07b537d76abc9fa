/*
 * Opens the premium menu when this object's tk2d UI item is clicked.
 */
using UnityEngine;

public class ShowPremiumButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GetComponent<tk2dUIItem>().OnClick += () => {
			MenusManager.Instance.proMenu.SetActive(true);
		};
	}
	


}
