/*
 * Opens url with Application.OpenURL whenever the tk2d UI item on this object is clicked.
 */
using UnityEngine;

public class FullVersionButton : MonoBehaviour {

	public string url;

	tk2dUIItem _item;
	public tk2dUIItem item
	{
		get 
		{
			if(_item == null)
			{
				_item = GetComponent<tk2dUIItem>();
			}
			return _item;
		}
	}

	// Use this for initialization
	void Start () {
		item.OnClick += OnClick;
	}

	void OnClick()
	{
		Application.OpenURL(url);
	}
}
