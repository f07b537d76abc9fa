/*
 * Drives a horizontally swiped carousel whose position comes from SwipeControl2's currentValue and
 * smoothValue. Setup must run first; it hands the swipe control the item width and last index,
 * lays out the items and hides them. After that, each Update slides the content, updates the page
 * dots when the page changes, and fades in the one or two items nearest the smoothed position.
 */
using UnityEngine;

public class ScrollPageControl : MonoBehaviour
{
	/// <summary>
	/// Starts at -1, so the first page assignment always refreshes the dots.
	/// </summary>
	private int lastPage = -1;
	private int currentPage;
	
	public int CurrentPage
	{
		get { return currentPage; }
		set {
			currentPage = value;
			if(currentPage != lastPage) {
				UpdatePage();
			}
			lastPage = currentPage;
		}
	}
	
	public int width;
	public Transform[] items;
	public tk2dSprite[] pages;
	public Transform content;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	private SwipeControl2 _swipeControl;
	public SwipeControl2 swipeControl {
		get {
			if(_swipeControl == null) {
				_swipeControl = GetComponent<SwipeControl2>();
			}
			return _swipeControl;
		}
	}

	public void Setup() {
		swipeControl.partWidth = width;
		swipeControl.maxValue = items.Length-1;
		swipeControl.Setup();
		
		OrderItems();

		foreach(Transform item in items) {
			SetItemAlpha(item, 0);
		}
	}
	
	public void UpdatePage() {
		for(int i=0;i<pages.Length;i++) {
			if(i == currentPage) {
				pages[i].spriteId = pages[i].GetSpriteIdByName("page-actived");
			} else {
				pages[i].spriteId = pages[i].GetSpriteIdByName("page-normal");
			}
		}
	}
	
	public void UpdateStartPage() {
		swipeControl.currentValue = currentPage;
		swipeControl.smoothValue = currentPage;
	}
	
	private void SetItemAlpha(Transform item, float alpha) {
		var adapter = item.GetComponent<tk2dAlphaAdapter>();
		adapter.Alpha = alpha;
	}

	// Update is called once per frame
	void Update ()
	{
		
		content.localPosition = new Vector3(-swipeControl.smoothValue*width, 0, -0.1f);
		CurrentPage = swipeControl.currentValue;
		
		// For example, smoothValue 1.3 gives item 1 an alpha of 0.7 here and item 2 an alpha of
		// 0.3 below. At a whole value both steps set the same item to 1.
		int i = Mathf.FloorToInt(swipeControl.smoothValue);
		if(i>=0 && i<=swipeControl.maxValue) {
			SetItemAlpha(items[i], 1-(swipeControl.smoothValue-i));
		}
		
		i = Mathf.CeilToInt(swipeControl.smoothValue);
		if(i>=0 && i<=swipeControl.maxValue) {
			SetItemAlpha(items[i], 1-(i-swipeControl.smoothValue));
		}
	}

	public void OrderItems() {
		for(int i=0;i<items.Length;i++) {
			items[i].localPosition = new Vector3(i*width, 0, 0);
			var uiItem = items[i].GetComponent<tk2dUIItem>();
			uiItem.sendMessageTarget = this.gameObject;
			uiItem.SendMessageOnUpMethodName = "OnUp";
			uiItem.SendMessageOnDownMethodName = "OnDown";
			// pages is indexed with items' count, so it needs at least that many entries. Dots are
			// centered: 3 pages sit at -1, 0 and 1.
			pages[i].transform.localPosition = new Vector3(i-(pages.Length-1)/2f, 0,0);
		}
	}
}
