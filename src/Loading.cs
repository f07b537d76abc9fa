/*
 * Wraps a loading overlay prefab loaded from Resources. Create instantiates it, and Show and Hide
 * toggle its whole GameObject.
 */
using UnityEngine;

public class Loading : SingletonAuto<Loading> {

    public static Loading Create() {
        return Instantiate(Resources.Load("Loading", typeof(Loading))) as Loading;
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
