/*
 * On each enable, fills the summary dialog with lifetime stats from `UserModel.Instance`: level
 * progress, score, stars as count, maximum and percentage, board clears, longest combo, matches
 * and total play time.
 */
using UnityEngine;

public class SummaryDialog : MonoBehaviour {
    public ExpBar expBar;

    public NumberLabel scoreLabel;

    public tk2dTextMesh starsLabel;

    public NumberLabel clearBoardsLabel;

    public NumberLabel comboLabel;

    public NumberLabel matchesLabel;

    public tk2dTextMesh totalTimeLabel;

    private void OnEnable() {
        Refresh();
    }

    private void Refresh() {
        expBar.Set(UserModel.Instance.data.level, UserModel.Instance.GetLevelProgress());
        scoreLabel.Number = UserModel.Instance.data.totalScore;
        // The maximum is packages × 28 × 4. With 3 packages and 84 stars that gives a 336 maximum
        // and a ratio of 0.25, which `P1` shows as a percentage with one decimal.
        starsLabel.text = string.Format("{0}/{1} ({2:P1})", UserModel.Instance.totalStars,
            GameModel.Instance.packages.Length * 28 * 4,
            UserModel.Instance.totalStars / (float) GameModel.Instance.packages.Length / 28f / 4f);
        clearBoardsLabel.Number = UserModel.Instance.data.clearBoards;
        comboLabel.Number = UserModel.Instance.data.longestCombo;
        matchesLabel.Number = UserModel.Instance.data.matches;
        // The time is in seconds. For 3725 the hour is 1 and the minute is 62 % 60 = 2, giving "1
        // hours 2 mins". Under an hour, only minutes are shown.
        var hour = (int) (UserModel.Instance.data.time/3600f);
        var minute = (int) (UserModel.Instance.data.time/60f)%60;
        if (hour == 0) {
            totalTimeLabel.text = string.Format("{0} mins", minute);
        } else {
            totalTimeLabel.text = string.Format("{0} hours {1} mins", hour, minute);
        }
    }
}
