/*
 * Opens the expert help menu when this object's UI item is clicked.
 */
using UnityEngine;

public class HelpButton2 : MonoBehaviour
{
	
	void Start()
	{
		GetComponent<tk2dUIItem>().OnClick += () => {
			MenusManager.Instance.expertHelpmenu.SetActive(true);
		};
	}
}
