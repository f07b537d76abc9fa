using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Like Singleton, but when the scene has no T one is made (through a public static T.Create() where
/// T declares one, else on a new object) and kept across scene loads.
/// </summary>
public class SingletonAuto<T> : Singleton<T> where T : MonoBehaviour
{
	public new static T Instance
	{
		get
		{
			if (Singleton<T>.Instance == null)
			{
				// Awake of the made object may reach Instance before it is stored here; the search
				// in Singleton finds it then.
				MethodInfo create = typeof(T).GetMethod("Create", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
				T made = create != null ? create.Invoke(null, null) as T : new GameObject(typeof(T).Name).AddComponent<T>();
				DontDestroyOnLoad(made.gameObject);
				instance = made;
			}
			return instance;
		}
	}
}
