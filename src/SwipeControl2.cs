/*
 * A horizontal paging control that maps the pointer's x position to a fractional page value,
 * `smoothValue`, and snaps it to a whole page, `currentValue`, between 0 and `maxValue`. `OnDown`
 * records where the drag starts. While the button is held, `Update` moves `smoothValue` with the
 * pointer and keeps the last five values. `OnUp` treats a short move as a click, while a longer
 * one is projected forward from those samples to pick the next page. Whenever nothing is dragging,
 * `Update` eases `smoothValue` toward `currentValue`.
 */
using System;
using System.Collections;
using UnityEngine;

public class SwipeControl2 : MonoBehaviour {
    public bool controlEnabled = true;

    public bool allowInput = true;

    public bool skipAutoSetup;

    public bool clickEdgeToSwitch = true;

    public float partWidth;

    public int startValue;

    public int currentValue;

    public int maxValue;

    private float partFactor = 1f;

    private bool touched;

    private int mouseStartArea;

    public Matrix4x4 matrix = Matrix4x4.identity;

    public float smoothValue;

    private float smoothStartPos;

    private float smoothDragOffset = 0.2f;

    private float lastSmoothValue;

    private float[] prevSmoothValue = new float[5];

    private float realtimeStamp;

    private float xVelocity;

    public float maxSpeed = 20f;

    public float changeFactor = 1f;

    private Vector2 mStartPos;

    private Vector3 pos;
    private Vector2 tPos;

    public bool debug;

    public Camera theCamera;
    public AudioClip slideClip;
    public Action onClick;

    private IEnumerator Start() {
        if (clickEdgeToSwitch && !allowInput) {
            Debug.LogWarning("You have enabled clickEdgeToSwitch, but it will not work because allowInput is disabled!",
                this);
        }
        // Setup waits 0.2 seconds, and `skipAutoSetup` lets the caller run `Setup` itself instead.
        yield return new WaitForSeconds(0.2f);
        if (!skipAutoSetup) {
            Setup();
        }
        yield break;
    }

    public void Setup() {
        // `partWidth` must be nonzero. It converts local units to pages, so with a width of 10 a
        // drag of 5 units moves half a page.
        partFactor = 1f/partWidth;
        smoothValue = currentValue;
        currentValue = startValue;

        if (matrix == Matrix4x4.zero) {
            matrix = Matrix4x4.identity.inverse;
        }
    }

    private float GetAvgValue(float[] arr) {
        var v = 0f;
        for (var i = 0; i < arr.Length; i++) {
            v += arr[i];
        }
        return v/arr.Length;
    }

    private void FillArrayWithValue(float[] arr, float val) {
        for (var i = 0; i < arr.Length; i++) {
            arr[i] = val;
        }
    }

    private void OnEnable() {
        touched = false;
        mouseStartArea = 0;
    }

    public void OnDown() {
        UpdateMousePosition();
        touched = true;
        mouseStartArea = 1;
        mStartPos = tPos;
        // The start point is stored so that `Update`'s `smoothStartPos - x*partFactor` equals the
        // current value at the press point. Moving right by one `partWidth` then lowers the value
        // by one page.
        smoothStartPos = smoothValue + tPos.x*partFactor;
        // Seeding the history with the current value stops earlier samples from counting as swipe
        // speed.
        FillArrayWithValue(prevSmoothValue, smoothValue);
    }

    public void OnUp() {
        UpdateMousePosition();
        touched = false;
        
        // This compares the squared distance, so the default `changeFactor` of 1 needs at least
        // one local unit of movement to count as a swipe.
        if ((tPos - mStartPos).sqrMagnitude >= changeFactor) {
            // The projection is the current value plus its recent change. It must differ from
            // `currentValue` by more than 0.2 before the page changes.
            if (currentValue - (smoothValue + (smoothValue - GetAvgValue(prevSmoothValue))) > smoothDragOffset ||
                currentValue - (smoothValue + (smoothValue - GetAvgValue(prevSmoothValue))) < -smoothDragOffset) {
                var last = currentValue;
                // With a value of 2.3 and a sample average of 2.1, the target is 2.3 + 4×0.2 =
                // 3.1, which rounds to page 3. The same 0.8 seeds the easing velocity so the
                // motion carries on in the swipe direction.
                currentValue = (int) Mathf.Round(smoothValue + 4*(smoothValue - GetAvgValue(prevSmoothValue)));
                xVelocity = 4*(smoothValue - GetAvgValue(prevSmoothValue));
                if (currentValue > maxValue) {
                    currentValue = maxValue;
                } else if (currentValue < 0) {
                    currentValue = 0;
                }
                if (currentValue != last) {
                    tk2dUIAudioManager.Instance.Play(slideClip);
                }
            }
        } else {
            if (onClick != null) {
                onClick();
            }
        }
        mouseStartArea = 0;
    }

    private void UpdateMousePosition() {
        if (theCamera == null) {
            theCamera = Camera.main;
        }
        // The mouse y is flipped against the screen height, converted to world space through the
        // camera and then into this object's local space. Finally the inverse of `matrix` is
        // applied.
        pos = new Vector3(Input.mousePosition[0], Screen.height - Input.mousePosition[1], 0);
        pos = theCamera.ScreenToWorldPoint(pos);
        pos = transform.InverseTransformPoint(pos);
        tPos = matrix.inverse.MultiplyPoint3x4(pos);
    }

    private void Update() {
        if (controlEnabled) {
            // `touched` is cleared every frame and set again only while a press that began through
            // `OnDown` is held, so easing resumes once the button is released.
            touched = false;
            if (allowInput) {
                if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) {
                    UpdateMousePosition();
                    if (mouseStartArea == 1) {
                        touched = true;
                        smoothValue = smoothStartPos - tPos.x*partFactor;
                        // Dragging may overshoot either end by 0.12 of a page before it is
                        // clamped.
                        if (smoothValue < -0.12f) {
                            smoothValue = -0.12f;
                        } else if (smoothValue > maxValue + 0.12f) {
                            smoothValue = maxValue + 0.12f;
                        }
                        // Samples shift toward the end of the array with the newest at index 0, so
                        // `GetAvgValue` averages the last five frames.
                        for (var i = prevSmoothValue.Length - 1; i > 0; i--) {
                            prevSmoothValue[i] = prevSmoothValue[i - 1];
                        }
                        prevSmoothValue[0] = smoothValue;
                    }
                }
            }
            if (!touched) {
                smoothValue = Mathf.SmoothDamp(smoothValue, currentValue,
                    ref xVelocity, 0.3f, maxSpeed, Time.realtimeSinceStartup - realtimeStamp);
            }
            realtimeStamp = Time.realtimeSinceStartup;
        }
    }

    private void OnGUI() {
        if (debug) {
            if (Input.touchCount > 0) {
                GUI.Label(
                    new Rect(Input.GetTouch(0).position.x + 15f,
                        (Screen.height - Input.GetTouch(0).position.y) - 60f,
                        200f, 100f), "pos : " + pos + "\ntPos: " + tPos);
            }

            GUI.matrix = matrix;
        }
    }
}
