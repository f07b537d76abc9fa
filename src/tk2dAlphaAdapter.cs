/*
 * Applies one alpha value to every tk2d sprite and text mesh on this object and its children, in
 * edit mode as well. The object lists are collected once in Start. An alpha set before Start is
 * held until then; afterwards each change to a new value rewrites the alpha of each colour at
 * once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dAlphaAdapter : MonoBehaviour
{
    tk2dBaseSprite[] sprites;
    tk2dTextMesh[] textMeshes;

    bool mStarted;
    /// <summary>
    /// Both start at -1, so Start applies nothing unless Alpha was set to another value first.
    /// </summary>
    float alpha = -1f;
    float oldAlpha = -1f;

    void Start()
    {
        UpdateTk2ds();
        mStarted = true;
        if (oldAlpha != alpha)
        {
            DoUpdate();
            oldAlpha = alpha;
        }
    }

    public float Alpha
    {
        get { return alpha; }

        set
        {
            alpha = value;
            // Before Start the arrays are not filled yet, so the value is only stored and Start
            // applies it.
            if (oldAlpha != alpha && mStarted)
            {
                DoUpdate();
                oldAlpha = alpha;
            }
        }
    }

    /// <summary>
    /// Only the alpha channel changes; each object's RGB stays as it was.
    /// </summary>
    public void DoUpdate()
    {
        foreach (var t in sprites)
        {
            Color c = t.color;
            c.a = alpha;
            t.color = c;
        }

        foreach (var t in textMeshes)
        {
            Color c = t.color;
            c.a = alpha;
            t.color = c;
        }
    }

    /// <summary>
    /// The arrays are cached, so call this after adding or removing child sprites or text meshes.
    /// </summary>
    public void UpdateTk2ds(){
        sprites = GetComponentsInChildren<tk2dBaseSprite>();
        textMeshes = GetComponentsInChildren<tk2dTextMesh>();
    }
}
