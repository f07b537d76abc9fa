/*
 * Gives a market item's display price, preferring the store's own price text and otherwise
 * formatting the currency and price.
 */
using Soomla.Store;

public static class SoomlaExtensions {

	public static string GetPriceString(this MarketItem item, string currency = "$", string format = "{0}{1:N2}") {
		if(string.IsNullOrEmpty(item.MarketPriceAndCurrency)) {
			return string.Format(format, currency, item.Price);
		} else {
			return item.MarketPriceAndCurrency;
		}
	}
}
