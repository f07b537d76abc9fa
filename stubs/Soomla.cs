// Stand-in for the Soomla store plug-in: items, catalogue, an inventory kept in a JSON file under
// Application.persistentDataPath, and a market that never takes payment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LitJson;

namespace Soomla.Levelup { }

namespace Soomla.Store {
	public abstract class VirtualItem {
		public string Name, ItemId;
		/// <summary>
		/// desc is dropped in this stub, whereas Soomla's VirtualItem keeps it as Description.
		/// </summary>
		protected VirtualItem(string name, string desc, string id) { Name = name; ItemId = id; }
	}

	public class VirtualCurrency : VirtualItem {
		public VirtualCurrency(string name, string desc, string id) : base(name, desc, id) { }
	}

	public class MarketItem {
		public string ProductId, MarketPriceAndCurrency;
		public double Price;
		public MarketItem(string productId, double price) { ProductId = productId; Price = price; }
	}

	public abstract class PurchaseType { }

	public class PurchaseWithMarket : PurchaseType {
		public MarketItem MarketItem;
		public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem(productId, price); }
	}

	public abstract class PurchasableVirtualItem : VirtualItem {
		public PurchaseType PurchaseType;
		protected PurchasableVirtualItem(string name, string desc, string id, PurchaseType purchase)
			: base(name, desc, id) { PurchaseType = purchase; }
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public int CurrencyAmount;
		public string CurrencyItemId;
		public VirtualCurrencyPack(string name, string desc, string id, int amount, string currencyId, PurchaseType purchase)
			: base(name, desc, id, purchase) { CurrencyAmount = amount; CurrencyItemId = currencyId; }
	}

	public abstract class VirtualGood : PurchasableVirtualItem {
		protected VirtualGood(string name, string desc, string id, PurchaseType purchase)
			: base(name, desc, id, purchase) { }
	}

	public class LifetimeVG : VirtualGood {
		public LifetimeVG(string name, string desc, string id, PurchaseType purchase)
			: base(name, desc, id, purchase) { }
	}

	public class VirtualCategory {
		/// <summary>
		/// The body is empty, so the name and item ids are dropped, whereas Soomla's
		/// VirtualCategory keeps them as Name and GoodItemIds.
		/// </summary>
		public VirtualCategory(string name, List<string> goodItemIds) { }
	}

	public interface IStoreAssets {
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public static class StoreEvents {
		public static event Action OnMarketItemsRefreshStarted;
		public static event Action<List<MarketItem>> OnMarketItemsRefreshFinished;
		public static event Action<string> OnMarketItemsRefreshFailed;
		public static event Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static event Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static event Action<PurchasableVirtualItem, string> OnItemPurchased;
		public static event Action<string> OnUnexpectedErrorInStore;
		public static event Action OnRestoreTransactionsStarted;
		public static event Action<bool> OnRestoreTransactionsFinished;

		internal static void Refreshed(List<MarketItem> items, string error) {
			OnMarketItemsRefreshStarted?.Invoke();
			if (items == null) OnMarketItemsRefreshFailed?.Invoke(error);
			else OnMarketItemsRefreshFinished?.Invoke(items);
		}

		internal static void PurchaseRefused(PurchasableVirtualItem item) {
			OnMarketPurchaseStarted?.Invoke(item);
			OnMarketPurchaseCancelled?.Invoke(item);
		}
	}

	public static class StoreInfo {
		internal static readonly Dictionary<string, VirtualItem> items = new Dictionary<string, VirtualItem>();

		/// <summary>
		/// An unknown id gives null in this stub, whereas Soomla's StoreInfo throws
		/// VirtualItemNotFoundException.
		/// </summary>
		public static VirtualItem GetItemByItemId(string itemId) {
			VirtualItem item;
			items.TryGetValue(itemId, out item);
			return item;
		}
	}

	public static class SoomlaStore {
		static bool initialized;

		/// <summary>
		/// The version and categories of the assets are not read in this stub; only currencies,
		/// goods and currency packs are registered.
		/// </summary>
		public static void Initialize(IStoreAssets assets) {
			StoreInfo.items.Clear();
			var all = new List<VirtualItem>(assets.GetCurrencies());
			all.AddRange(assets.GetGoods());
			all.AddRange(assets.GetCurrencyPacks());
			foreach (var item in all) StoreInfo.items[item.ItemId] = item;
			initialized = true;
		}

		// Answers at once; price texts are made from the items' own prices.
		public static void RefreshMarketItemsDetails() {
			if (!initialized) {
				StoreEvents.Refreshed(null, "The store is not initialized.");
				return;
			}
			var marketItems = new List<MarketItem>();
			foreach (var item in StoreInfo.items.Values) {
				var market = item is PurchasableVirtualItem p ? p.PurchaseType as PurchaseWithMarket : null;
				if (market == null) continue;
				market.MarketItem.MarketPriceAndCurrency = "$" + market.MarketItem.Price.ToString("0.00", CultureInfo.InvariantCulture);
				marketItems.Add(market.MarketItem);
			}
			StoreEvents.Refreshed(marketItems, null);
		}
	}

	// Balances by item id, in soomla_balances.json under the current persistentDataPath.
	public static class StoreInventory {
		static string FilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "soomla_balances.json"); } }

		static Dictionary<string, int> Load() {
			if (!File.Exists(FilePath)) return new Dictionary<string, int>();
			return JsonMapper.ToObject<Dictionary<string, int>>(File.ReadAllText(FilePath));
		}

		static void Change(string itemId, int amount) {
			var balances = Load();
			int balance;
			balances.TryGetValue(itemId, out balance);
			balances[itemId] = Math.Max(0, balance + amount);
			Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonMapper.ToJson(balances));
		}

		public static int GetItemBalance(string itemId) {
			int balance;
			Load().TryGetValue(itemId, out balance);
			return balance;
		}

		public static void GiveItem(string itemId, int amount) { Change(itemId, amount); }

		// Never below zero.
		public static void TakeItem(string itemId, int amount) { Change(itemId, -amount); }

		// Unpaid: the purchase starts and is cancelled; no balance changes.
		public static void BuyItem(string itemId) {
			UnityEngine.Debug.Log("BuyItem " + itemId + ": cancelled (unpaid)");
			StoreEvents.PurchaseRefused(StoreInfo.GetItemByItemId(itemId) as PurchasableVirtualItem);
		}
	}
}
