/*
 * A button that applies background bg through Game when clicked; if lockGo is set, non-pro users
 * see the pro-only menu instead. A bg of 99 never subscribes to clicks. Refresh shows lockGo only
 * to non-pro users.
 */
using UnityEngine;

public class ChangeTileBgButton : MonoBehaviour {

	public int bg;
	public GameObject check;

	public GameObject lockGo;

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
		if(bg != 99)
		{
			item.OnClick += OnClick;
		}
		Refresh();
	}

	void OnClick()
	{
		if(lockGo == null || SingletonAuto<UserModel>.Instance.isPro)
		{
			Game.Instance.ChangeTileBg(bg);
		}
		else
		{
			MenusManager.Instance.onlypro.SetActive(true);
		}
	}

	public void Refresh()
	{
		if(lockGo != null)
		{
			if(SingletonAuto<UserModel>.Instance.isPro)
			{
				lockGo.SetActive(false);
			}
			else
			{
				lockGo.SetActive(true);
			}
		}
	}
}
