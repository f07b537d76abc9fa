using UnityEngine;
using Soomla.Store;

/// <summary>
/// A press of the tk2dUIItem beside it buys the store item named by identifier.
/// </summary>
public class PurchaseButton : MonoBehaviour
{
	public string identifier;
	public tk2dTextMesh title;

	void Start()
	{
		GetComponent<tk2dUIItem>().OnClick += Buy;
	}

	void Buy()
	{
		StoreInventory.BuyItem(identifier);
	}
}
