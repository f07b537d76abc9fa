using UnityEngine;

/// <summary>
/// The one object of type T in the scene, found on first use and forgotten once it is destroyed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType(typeof(T)) as T;
			return instance;
		}
	}

	public virtual void OnDestroy()
	{
		if (instance == this) instance = null;
	}
}
