/*
 * Opens the help menu when this object's UI item is clicked.
 */
using UnityEngine;

public class HelpButton : MonoBehaviour
{
	
	void Start()
	{
		GetComponent<tk2dUIItem>().OnClick += () => {
			MenusManager.Instance.helpMenu.SetActive(true);
		};
	}
}
