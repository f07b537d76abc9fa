/// <summary>
/// The progress overlay shown while the store is busy.
/// </summary>
public static class PJUtils
{
	public static void ShowProgressHUD()
	{
		SingletonAuto<Loading>.Instance.Show();
	}

	public static void HideProgressHUD()
	{
		SingletonAuto<Loading>.Instance.Hide();
	}
}
