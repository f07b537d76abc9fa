using UnityEngine;

/// <summary>
/// The menus of a scene. In the main menu it also joins the package pages to the stages menu and
/// starts Daily Zen; the game scene has only the shop and dialogs, so the other fields stay empty.
/// </summary>
public class MenusManager : SingletonAuto<MenusManager>
{
	public GameObject shopMenu;
	public GameObject helpMenu;
	public GameObject expertHelpmenu;
	public GameObject proMenu;
	public GameObject onlypro;

	public ScrollPageControl pages;
	public StagesMenu stagesMenu;
	public NumberLabel dailyBonusLabel;

	UserModel userModel
	{
		get { return UserModel.Instance; }
	}

	void Start()
	{
		if (pages == null) return;
		Loading.Instance.Hide();
		userModel.UnlockNewPackages();
		pages.Setup();
		pages.CurrentPage = userModel.data.currentPack;
		pages.UpdateStartPage();
		pages.swipeControl.onClick = OpenPackage;
		dailyBonusLabel.Number = userModel.GetNextBonus();
	}

	/// <summary>
	/// A click (not a swipe) on the package pages opens the stages of the page shown.
	/// </summary>
	void OpenPackage()
	{
		int p = pages.swipeControl.currentValue;
		stagesMenu.pack = p;
		if (stagesMenu.stageButtons == null || stagesMenu.stageButtons.Length == 0)
			stagesMenu.GenerateStageButtons();
		stagesMenu.gameObject.SetActive(true);
		stagesMenu.Refresh();
		userModel.data.currentPack = p;
		userModel.Save();
	}

	/// <summary>
	/// On a new day the bonus is cleared first, so that day's first win pays it.
	/// </summary>
	public void PlayDailyZen()
	{
		if (userModel.CanPlayDailyZen()) userModel.ClearDailyZenBonus();
		Game.PlayDailyZen();
	}
}
