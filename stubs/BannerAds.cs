// Stand-in for the banner ads plug-in: no banner is drawn; only whether one would be shown is kept.
public static class BannerAds {
	public static bool visible;

	public static void Show() {
		visible = true;
	}

	public static void Hide() {
		visible = false;
	}
}
