// Stand-in for 2D Toolkit (tk2d), the sprite, text and UI kit: it keeps what the game sets (sprite
// names and ids, colors, texts, toggle states, progress) and lets the host and the tests press a
// button from code. Nothing is drawn; sprite ids come from one shared name table, with no art.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dBaseSprite : MonoBehaviour
{
	// Id 0 is the blank sprite; every other name gets the next id the first time it is asked for.
	static readonly List<string> names = new List<string> { "" };
	static readonly Dictionary<string, int> ids = new Dictionary<string, int> { { "", 0 } };

	public Color color = Color.white;
	public int spriteId;
	public int SortingOrder;

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return new tk2dSpriteDefinition { name = names[spriteId] }; }
	}

	public int GetSpriteIdByName(string name)
	{
		int id;
		if (!ids.TryGetValue(name, out id))
		{
			id = names.Count;
			names.Add(name);
			ids[name] = id;
		}
		return id;
	}

	public void SetSprite(string name) { spriteId = GetSpriteIdByName(name); }

	public void MakePixelPerfect() { }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions;
}

public class tk2dFontData : UnityEngine.Object { }

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public tk2dFontData font;
}

public class tk2dUIItem : MonoBehaviour
{
	public event Action OnDown, OnUp, OnClick;

	public GameObject sendMessageTarget;
	public string SendMessageOnDownMethodName = "";
	public string SendMessageOnUpMethodName = "";
	public string SendMessageOnClickMethodName = "";

	/// <summary>
	/// A touch and release on the item: down, up, then click, each also sent by name to
	/// sendMessageTarget. An inactive item, or one whose collider is disabled, is not hit.
	/// </summary>
	public bool Press()
	{
		if (!gameObject.activeInHierarchy || (collider != null && !collider.enabled)) return false;
		Raise(OnDown, SendMessageOnDownMethodName);
		Raise(OnUp, SendMessageOnUpMethodName);
		Raise(OnClick, SendMessageOnClickMethodName);
		return true;
	}

	void Raise(Action handlers, string methodName)
	{
		if (handlers != null) handlers();
		if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName)) sendMessageTarget.SendMessage(methodName);
	}
}

/// <summary>
/// Flips on each click of the tk2dUIItem on the same object (added before this component).
/// Setting IsOn from code does not raise OnToggle.
/// </summary>
public class tk2dUIToggleButton : MonoBehaviour
{
	public event Action<tk2dUIToggleButton> OnToggle;

	public bool IsOn { get; set; }

	void Awake()
	{
		GetComponent<tk2dUIItem>().OnClick += () =>
		{
			IsOn = !IsOn;
			if (OnToggle != null) OnToggle(this);
		};
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public float Value { get; set; }
}

public class tk2dCamera : MonoBehaviour
{
	static tk2dCamera instance;

	public static tk2dCamera Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType<tk2dCamera>();
			return instance;
		}
	}

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;
}

public class tk2dUIAudioManager : MonoBehaviour
{
	static tk2dUIAudioManager instance;

	public static tk2dUIAudioManager Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType<tk2dUIAudioManager>();
			if (instance == null) instance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
			return instance;
		}
	}

	public void Play(AudioClip clip)
	{
		AudioSource source = audio;
		if (source == null) source = gameObject.AddComponent<AudioSource>();
		source.PlayOneShot(clip);
	}
}
