/// <summary>
/// The progress overlay shown while the store is busy.
/// </summary>
public static class PJUtils
{
	public static void ShowProgressHUD()
	{
		Loading.Instance.Show();
	}

	public static void HideProgressHUD()
	{
		Loading.Instance.Hide();
	}
}
