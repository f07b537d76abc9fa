/*
 * Shows the shuffle packs and the combo upgrade with their store prices. Start subscribes to store
 * events and then calls OnEnable itself, since the first OnEnable runs before Start and returns
 * early while mStarted is false. Each enable hides the content and asks the store for market
 * details. On success the prices are filled in and the content is shown; on failure an error
 * dialog appears and the shop deactivates itself. A purchase re-runs Refresh.
 */
using UnityEngine;
using Soomla.Store;

public class Shop : MonoBehaviour
{
	public PurchaseButton[] items;
	public AudioClip buyClip;
	public NumberLabel shufflesLabel;
	public TextMesh comboLvLabel;
	public TextMesh comboDescLabel;
	public tk2dUIItem closeItem;
	
	private bool mStarted;

	public GameObject content;
	
	bool fetched = false;

	// Use this for initialization
	void Start ()
	{
		mStarted = true;

		StoreEvents.OnMarketItemsRefreshStarted += () => {
			PJUtils.ShowProgressHUD();
		};

		StoreEvents.OnMarketItemsRefreshFinished += (System.Collections.Generic.List<MarketItem> ls) => {
			PJUtils.HideProgressHUD();
			OnProductsFetched();
		};

		StoreEvents.OnMarketItemsRefreshFailed += (string error) => {
			PJUtils.HideProgressHUD();

			DialogManager.Instance.SetLabel("Cancel", "Cancel", "Cancel");
			DialogManager.Instance.ShowSubmitDialog("Error",error);

			gameObject.SetActive(false);
		};

		StoreEvents.OnItemPurchased += (PurchasableVirtualItem item, string payload) => {
			Refresh();
		};

		OnEnable();
	}

	void OnEnable() {
		if(!mStarted) return;

		content.SetActive(false);
		fetched = false;
		
		SoomlaStore.RefreshMarketItemsDetails();
	}

	void OnDisable() {
	}

	void OnProductsFetched() {
		fetched = true;

		content.SetActive(true);
		// Each lookup casts the item to a market purchase, so every listed pack must be sold
		// through the market.
		UpdateShop(IAPAssets.ID_SHUFFLES_5, IAPAssets.SHUFFLES_5.Name, ((StoreInfo.GetItemByItemId(IAPAssets.ID_SHUFFLES_5) as PurchasableVirtualItem).PurchaseType as PurchaseWithMarket).MarketItem.GetPriceString());
		UpdateShop(IAPAssets.ID_SHUFFLES_20, IAPAssets.SHUFFLES_20.Name, ((StoreInfo.GetItemByItemId(IAPAssets.ID_SHUFFLES_20) as PurchasableVirtualItem).PurchaseType as PurchaseWithMarket).MarketItem.GetPriceString());
		UpdateShop(IAPAssets.ID_SHUFFLES_99, IAPAssets.SHUFFLES_99.Name, ((StoreInfo.GetItemByItemId(IAPAssets.ID_SHUFFLES_99) as PurchasableVirtualItem).PurchaseType as PurchaseWithMarket).MarketItem.GetPriceString());

		Refresh();
	}

	
	/// <summary>
	/// Every button whose identifier matches is updated; if none match, nothing changes.
	/// </summary>
	public void UpdateShop(string identifier, string title, string price) {
		foreach(var item in items) {
			if(item.identifier == identifier) {
				item.title.text = string.Format("{0} - {1}", Lanroro.LocalizationManager.Localize(title), price);
			}
		}
	}
	
	public void Refresh() {
		Debug.Log("shuffles refresh: " + StoreInventory.GetItemBalance(IAPAssets.ID_CURRENCY_SHUFFLES));
		shufflesLabel.Number = UserModel.Instance.shuffles;

		var combo = StoreInfo.GetItemByItemId(IAPAssets.ID_COMBOS_1) as PurchasableVirtualItem;
		comboLvLabel.text = string.Format(Lanroro.LocalizationManager.Localize("Extra 1s combo time - {0}"), (combo.PurchaseType as PurchaseWithMarket).MarketItem.MarketPriceAndCurrency);
		// Shows the combo balance plus one; a balance of 2 reads "+3".
		comboDescLabel.text = string.Format(Lanroro.LocalizationManager.Localize("Combo time +{0} seconds"), StoreInventory.GetItemBalance(IAPAssets.ID_CURRENCY_COMBOS) + 1);
	}
}
