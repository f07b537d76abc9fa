// Stand-in for the Chartboost ads SDK: interstitials are only marked as cached; showing one shows
// nothing and reports it dismissed at once.
using System;

namespace ChartboostSDK {
	public class CBLocation {
		public static readonly CBLocation Default = new CBLocation();
	}

	public static class Chartboost {
		public static event Action<CBLocation> didDismissInterstitial;

		static bool cached;

		public static void cacheInterstitial(CBLocation location) {
			cached = true;
		}

		public static bool hasInterstitial(CBLocation location) {
			return cached;
		}

		public static void showInterstitial(CBLocation location) {
			cached = false;
			didDismissInterstitial?.Invoke(location);
		}

		public static void cacheMoreApps(CBLocation location) {
		}
	}
}
