using UnityEngine;

/// <summary>
/// A message dialog with a title, a message and three buttons; all texts are localized.
/// </summary>
public class DialogManager : SingletonAuto<DialogManager>
{
	public GameObject dialog;
	public tk2dTextMesh titleLabel;
	public tk2dTextMesh messageLabel;
	public tk2dTextMesh[] buttonLabels = new tk2dTextMesh[3];

	public void SetLabel(string first, string second, string third)
	{
		string[] names = { first, second, third };
		for (int i = 0; i < buttonLabels.Length; i++)
			buttonLabels[i].text = Lanroro.LocalizationManager.Localize(names[i]);
	}

	public void ShowSubmitDialog(string title, string message)
	{
		titleLabel.text = Lanroro.LocalizationManager.Localize(title);
		messageLabel.text = Lanroro.LocalizationManager.Localize(message);
		dialog.SetActive(true);
	}
}
