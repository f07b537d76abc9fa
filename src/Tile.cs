/*
 * A single board tile. Its grid position is `x`, `y`, `z`, and its background index, type and
 * style pick sprites by name. Selection and selectability choose which of two mask overlays is
 * shown, `SetLayer` sets depth and draw order, clicks go to the `BoardController`, and `PlayBlink`
 * runs a short hint animation.
 */
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

public class Tile : MonoBehaviour {
    public int x;

    public int y;

    public int z;

    public int bg;

    public int style;

    private int type;

    bool isSelected;

    bool isSelectable;

    bool hinting;

    public tk2dSprite sprite, backSprite, maskSprite, maskSprite2;

    public GameObject selectedGo;

    public GameObject center;

    public bool dead;

    public bool hideSprite {
        get { return !sprite.gameObject.activeSelf; }
        set { sprite.gameObject.SetActive(!value); }
    }

    public int Type {
        get { return type; }
        set { type = value; }
    }

    public bool IsSelected {
        get { return isSelected; }
        set {
            isSelected = value;
            UpdateBackground();
        }
    }

    public bool IsSelectable {
        get { return isSelectable; }
        set {
            isSelectable = value;
            UpdateBackground();
        }
    }

    public void SetLayer(int layer) {
        // Each layer moves the tile 0.0001 closer in z and takes four consecutive sort orders.
        // Layer 2, for example, gives back 4, selected mask 5, face 6 and disabled mask 7.
        transform.position = transform.position + new Vector3(0, 0, -layer*0.0001f);
        backSprite.SortingOrder = layer*2;
        maskSprite2.SortingOrder = backSprite.SortingOrder + 1;
        sprite.SortingOrder = maskSprite2.SortingOrder + 1;
        maskSprite.SortingOrder = sprite.SortingOrder + 1;
    }

    private void OnClick() {
        BoardController.Instance.SelectTile(this);
    }

    public void UpdateBackground() {
        // A background index of 0 gives "block-bg-01", and type 5 with style 0 gives
        // "block-005-01".
        backSprite.spriteId = backSprite.GetSpriteIdByName(string.Format("block-bg-{0:00}", bg + 1));
        sprite.spriteId = sprite.GetSpriteIdByName(string.Format("block-{0:000}-{1:00}", type, style + 1));
        maskSprite.spriteId = maskSprite.GetSpriteIdByName("block-bg-disabled");
        maskSprite2.spriteId = maskSprite2.GetSpriteIdByName("block-bg-selected");
        // Selection wins over everything else. The disabled mask appears only for unselectable
        // tiles while the user's `radio` setting is on.
        if (isSelected) {
            maskSprite.gameObject.SetActive(false);
            maskSprite2.gameObject.SetActive(true);
        } else if (!isSelectable && UserModel.Instance.data.radio) {
            maskSprite.gameObject.SetActive(true);
            maskSprite2.gameObject.SetActive(false);
        } else {
            maskSprite.gameObject.SetActive(false);
            maskSprite2.gameObject.SetActive(false);
        }

        backSprite.MakePixelPerfect();
    }

    /*
     * Hints
     */
    public IEnumerator PlayBlink() {
        // The `hinting` flag makes a second call return at once while a blink is already running.
        if (hinting) {
            yield break;
        }
        Tweener t1, t2;
        hinting = true;
        maskSprite2.gameObject.SetActive(true);
        maskSprite2.color = Color.white;
        t1 = HOTween.To(maskSprite2, 0.7f, new TweenParms().Prop("color", Color.clear).Loops(-1, LoopType.Yoyo));
        center.transform.localScale = Vector3.one;
        t2 = HOTween.To(center.transform, 0.5f,
            new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1f)).Loops(-1, LoopType.Yoyo));
        yield return new WaitForSeconds(3);
        t1.Kill();
        t2.Kill();
        // A dead tile stops here without restoring its look and leaves `hinting` set, so later
        // hints return at once.
        if (dead) {
            yield break;
        }

        maskSprite2.gameObject.SetActive(false);
        maskSprite2.color = Color.white;
        center.transform.localScale = Vector3.one;
        // This redraw restores whichever mask the current selection state calls for, after the
        // blink hid the selected mask.
        UpdateBackground();
        hinting = false;
    }

    public void PlaySelected() {
        selectedGo.SetActive(true);
    }

    public void StopPlaySelected() {
        selectedGo.SetActive(false);
    }

    public void PlayExplode() {
    }
}
