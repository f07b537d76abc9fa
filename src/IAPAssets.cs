/*
 * Declares the Soomla store catalogue: two virtual currencies, four currency packs bought through
 * the market, and one lifetime good. Each pack refers to its currency by the same ID constant that
 * built that currency, which is how the store links a purchase to the balance it raises. The
 * static instances are built once, and the IStoreAssets methods return them in fresh arrays
 * whenever they are called.
 */
using AssemblyCSharp;
using System.Collections.Generic;
using Soomla.Levelup;
using Soomla.Store;
using Soomla;

public class IAPAssets : IStoreAssets {
	public const string ID_CURRENCY_SHUFFLES = "currency_shuffles";
	public const string ID_CURRENCY_COMBOS = "currency_combos";

	/// <summary>
	/// Each of these IDs serves both as the store item id and as the market product id passed to
	/// PurchaseWithMarket.
	/// </summary>
	public const string ID_COMBOS_1 = "zen.combo";
	public const string ID_SHUFFLES_5 = "zen.shuffles5";
	public const string ID_SHUFFLES_20 = "zen.shuffles20";
	public const string ID_SHUFFLES_99 = "zen.shuffles99";
	public const string ID_REMOVEADS = "zen.removeads";
	
	public static VirtualCurrency CURRENCY_SHUFFLES = new VirtualCurrency(
		"shuffles", "", IAPAssets.ID_CURRENCY_SHUFFLES);
	
	public static VirtualCurrency CURRENCY_COMBOS = new VirtualCurrency(
		"combos", "", IAPAssets.ID_CURRENCY_COMBOS);
	
	/// <summary>
	/// Grants 1 unit of the combos currency for a market price of 0.99.
	/// </summary>
	public static VirtualCurrencyPack COMBOS_1 = new VirtualCurrencyPack(
		"1 Combo", 									
		"",				
		ID_COMBOS_1,										
		1,									
		IAPAssets.ID_CURRENCY_COMBOS, 															
		new PurchaseWithMarket(IAPAssets.ID_COMBOS_1, 0.99));

    public static VirtualCurrencyPack SHUFFLES_5 = new VirtualCurrencyPack(
		"5 Shuffles Pack", 									
		"",				
		ID_SHUFFLES_5,										
		5,									
		IAPAssets.ID_CURRENCY_SHUFFLES, 															
		new PurchaseWithMarket(IAPAssets.ID_SHUFFLES_5, 0.99));
	
	public static VirtualCurrencyPack SHUFFLES_20 = new VirtualCurrencyPack(
		"20 Shuffles Pack", 									// name
		"",				// description
		ID_SHUFFLES_20,										// item id
		20,									// number of currencies in the pack
		IAPAssets.ID_CURRENCY_SHUFFLES, 															// the currency associated with this pack
		new PurchaseWithMarket(IAPAssets.ID_SHUFFLES_20, 2.99));

    public static VirtualCurrencyPack SHUFFLES_99 = new VirtualCurrencyPack(
		"99 Shuffles Pack", 									// name
		"",				// description
		ID_SHUFFLES_99,										// item id
		99,									// number of currencies in the pack
		IAPAssets.ID_CURRENCY_SHUFFLES, 															// the currency associated with this pack
		new PurchaseWithMarket(IAPAssets.ID_SHUFFLES_99, 12.99));

    /// <summary>
    /// A LifetimeVG is bought once and kept, unlike the packs, which add to a balance.
    /// </summary>
    public static VirtualGood REMOVE_ADS = new LifetimeVG(
	    "Premium Edition",														// name
	    "",													// description
	    ID_REMOVEADS,															// item id
	    new PurchaseWithMarket(IAPAssets.ID_REMOVEADS, 2.99));							// the way this virtual good is purchased

	/// <summary>
	/// The category is created with an empty item list.
	/// </summary>
	public static VirtualCategory GENERAL_CATEGORY = new VirtualCategory(
	    "General", new List<string>{});

	/** IStoreAssets **/
	public int GetVersion() {
		return 0;
	}

	public VirtualCurrency[] GetCurrencies() {
		// Every currency that a pack references must be listed here.
		return new VirtualCurrency[]{CURRENCY_COMBOS, CURRENCY_SHUFFLES};
	}
	
	public VirtualGood[] GetGoods() {
		return new VirtualGood[]{REMOVE_ADS};
	}

	public VirtualCurrencyPack[] GetCurrencyPacks() {
		// The single combo pack is offered alongside the three shuffle packs.
		return new VirtualCurrencyPack[]{
            SHUFFLES_5,
            SHUFFLES_20,
            SHUFFLES_99,
			COMBOS_1};
	}

	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{GENERAL_CATEGORY};
	}
}
