/*
 * Drives the stage-selection screen for a single pack, the index in `pack`. `Refresh` fills in the
 * pack's name, background and star totals from the `GameModel` and `UserModel`. It then calls
 * `RefreshModes`, which sets the zen/expert visuals and finally calls `RefreshStageButtons` to
 * push each stage's saved progress into its button. `GenerateStageButtons`, or the inspector, must
 * fill `stageButtons` before any refresh runs. The two mode handlers flip `expertModes[pack]`,
 * save, and redraw the screen through `Refresh`.
 */
using Holoville.HOTween;
using Lanroro;
using UnityEngine;

public class StagesMenu : MonoBehaviour {
    public StageButton[] stageButtons;

    public Transform stagesRoot;

    public StageButton stageButtonPrefab;

    public tk2dTextMesh nameTextMesh;

    public tk2dTextMesh starsTextMesh;

    public tk2dTextMesh expertStarsTextMesh;

    public tk2dSlicedSprite sprite;

    public Transform star;

    public Transform expertStar;

    public tk2dSprite expertStarButtonSprite;

    public tk2dSprite startButtonSprite;

    public tk2dUIItem starButton;

    public tk2dUIToggleButton expertButton;

    public GameObject expertDialog;

    public tk2dSprite bgSprite;

    public GameObject zenParticle;

    public GameObject expertParticle;

    public AudioClip modeClip;

    private UserModel _userModel;

    // Cache.
    public UserModel userModel {
        get {
            // The lookup runs only while the field is null, so the scene search happens once and
            // later reads reuse the cached model.
            if (_userModel == null)
                _userModel = FindObjectOfType(typeof(UserModel)) as UserModel;

            return _userModel;
        }
    }

    private GameModel _data;

    public GameModel data {
        get {
            if (_data == null)
                _data = FindObjectOfType(typeof(GameModel)) as GameModel;

            return _data;
        }
    }

    public int pack;

    public void Close() {
        gameObject.SetActive(false);
    }

    public void Refresh() {
        var packageName = data.packages[pack].name;
        var packageStars = userModel.packStars[pack];
        // Each stage can earn up to three stars, so a 28-stage pack gives a total of 84.
        var totalStars = data.packages[pack].stages * 3;
        sprite.spriteId = sprite.GetSpriteIdByName(data.packages[pack].GetImageName());
        nameTextMesh.text = Lanroro.LocalizationManager.Localize(packageName);
        if (userModel.data.expertModes[pack]) {
            nameTextMesh.text += Lanroro.LocalizationManager.Localize("(EXPERT)");
            bgSprite.SetSprite("stage-bg-expert");
        } else {
            bgSprite.SetSprite("stage-bg");
        }
        // With 7 stars earned out of 84, the `00` format pads the counts to give "07/84".
        starsTextMesh.text = string.Format("{0:00}/{1:00}", packageStars, totalStars);
        // The expert count is shown against the plain stage count, not against three times it.
        expertStarsTextMesh.text = string.Format("{0:00}/{1:00}", userModel.expertStars[pack],
            data.packages[pack].stages);
        RefreshModes();
    }

    public void RefreshStageButtons() {
        for (var i = 0; i < stageButtons.Length; i++) {
            stageButtons[i].pack = pack;
            stageButtons[i].stage = i;
            // The button index doubles as the stage index into the saved progress, so
            // `stageButtons` must not be longer than that pack's stage list.
            var stage = userModel.data.stages[pack][i];
            var stageDesc = data.GetStage(pack, i);
            stageButtons[i].expert = userModel.data.expertModes[pack];
            stageButtons[i].unlocked = stage.unlocked;
            stageButtons[i].stageName = stageDesc.name;
            // In expert mode every stage is forced unlocked and shows its expert stars, whatever
            // the zen unlock state is.
            if (stageButtons[i].expert) {
                stageButtons[i].stars = stage.expertStars;
                stageButtons[i].unlocked = true;
            } else {
                stageButtons[i].stars = stage.stars;
            }

            stageButtons[i].plays = stage.plays;
            stageButtons[i].Refresh();
        }
    }

    public void GenerateStageButtons() {
        // The grid is 4 rows of 7 columns, giving 28 buttons stored row by row at index `i * 7 +
        // j`.
        stageButtons = new StageButton[28];
        float xa = 6f;
        float ya = 5.2f;

        int row = 4;
        int column = 7;

        for (int i = 0; i < row; i++) {
            for (int j = 0; j < column; j++) {
                var stageButton = Instantiate(stageButtonPrefab) as StageButton;
                stageButton.transform.parent = stagesRoot;
                // Columns are centred on column 3: j=0 sits at x=-18 and j=6 at x=18. Rows run
                // from y=7.8 when i=0 down to y=-7.8 when i=3. The z of -1 puts the buttons in
                // front of the root.
                stageButton.transform.localPosition = new Vector3(xa * (j - 3), ya * (3 - i - 1.5f), -1f);
                stageButtons[i * column + j] = stageButton;
            }
        }
    }

    public void RefreshModes() {
        // The expert toggle shows whether the pack is cleared, not which mode is active.
        if (!userModel.IsPackageCleared(pack)) {
            expertButton.IsOn = false;
        } else {
            expertButton.IsOn = true;
        }

        if (userModel.data.expertModes[pack]) {
            // The running spin is killed before the rotation is reset, so the tween cannot
            // overwrite the reset.
            HOTween.Kill(star);
            star.localRotation = Quaternion.identity;
            // An alpha of 0.6 dims the widgets of the inactive mode, and full alpha marks the
            // active one.
            star.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0.6f);
            startButtonSprite.color = new Color(1f, 1f, 1f, 0.6f);
            starsTextMesh.color = new Color(1f, 1f, 1f, 0.6f);
            expertStar.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);
            expertStarButtonSprite.color = new Color(1f, 1f, 1f, 1f);
            expertStarsTextMesh.color = new Color(1f, 1f, 1f, 1f);
            // The incremental loop adds another 180 degrees on each one-second loop, so the active
            // star spins without end.
            HOTween.To(expertStar, 1f, new TweenParms().Prop("localRotation", Quaternion.Euler(0f, 0f, 180f))
                .Loops(-1, LoopType.Incremental).Ease(EaseType.Linear));
            zenParticle.SetActive(false);
            expertParticle.SetActive(true);
        } else {
            star.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);
            startButtonSprite.color = new Color(1f, 1f, 1f, 1f);
            starsTextMesh.color = new Color(1f, 1f, 1f, 1f);
            HOTween.To(star, 1f, new TweenParms().Prop("localRotation", Quaternion.Euler(0f, 0f, 180f))
                .Loops(-1, LoopType.Incremental).Ease(EaseType.Linear));
            HOTween.Kill(expertStar);
            expertStar.localRotation = Quaternion.identity;
            expertStar.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0.6f);
            expertStarButtonSprite.color = new Color(1f, 1f, 1f, 0.6f);
            expertStarsTextMesh.color = new Color(1f, 1f, 1f, 0.6f);
            zenParticle.SetActive(true);
            expertParticle.SetActive(false);
        }

        RefreshStageButtons();
    }

    public void OnClickZenMode() {
        // Leaving when zen is already active skips the save, the redraw and the sound.
        if (!userModel.data.expertModes[pack])
            return;
        userModel.data.expertModes[pack] = false;
        userModel.Save();
        Refresh();
        tk2dUIAudioManager.Instance.Play(modeClip);
    }

    public void OnClickExpertMode() {
        if (userModel.data.expertModes[pack])
            return;
        // An uncleared pack cannot enter expert mode; the dialog is shown and no state changes.
        if (!userModel.IsPackageCleared(pack)) {
            expertDialog.SetActive(true);
            return;
        }
        userModel.data.expertModes[pack] = true;
        userModel.Save();
        Refresh();
        tk2dUIAudioManager.Instance.Play(modeClip);
    }

    private void Start() {
        expertButton.GetComponent<tk2dUIItem>().OnClick +=
            OnClickExpertMode;
        // Any toggle is overwritten straight away with the pack's cleared state, so taps cannot
        // change what the toggle shows.
        expertButton.OnToggle +=
            delegate {
                if (!userModel.IsPackageCleared(pack)) {
                    expertButton.IsOn = false;
                } else {
                    expertButton.IsOn = true;
                }
            };
        starButton.OnClick +=
            OnClickZenMode;
    }
}
