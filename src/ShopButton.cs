/*
 * Opens the shop menu when this object's tk2d UI item is clicked.
 */
using UnityEngine;

public class ShopButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GetComponent<tk2dUIItem>().OnClick += () => {
			MenusManager.Instance.shopMenu.SetActive(true);
		};
	}
	
}
