// Stand-in for the Unity engine: application, resources, time, input, screen, camera, audio, logging,
// the plain components and the social API. Sounds are recorded, not played; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public enum KeyCode { None, Escape }

	public enum SystemLanguage { Chinese, English }

	public class HideInInspector : Attribute { }

	public class ExecuteInEditMode : Attribute { }

	public static class Application
	{
		/// <summary>
		/// The folder for saved files; the host and the tests set it.
		/// </summary>
		public static string persistentDataPath { get; set; }
		public static bool isPlaying { get { return true; } }
		public static SystemLanguage systemLanguage { get; set; } =
			CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? SystemLanguage.Chinese : SystemLanguage.English;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";

		/// <summary>
		/// URLs asked to open, in order; the host shows them.
		/// </summary>
		public static readonly List<string> openedURLs = new List<string>();

		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
			Debug.Log("OpenURL " + url);
		}

		public static void LoadLevel(int index) { Engine.LoadScene(index); }

		public static void LoadLevelAsync(string name) { Engine.LoadScene(Engine.SceneIndex(name)); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		static string Find(string path)
		{
			string dir = Path.Combine(folder, Path.GetDirectoryName(path));
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path)) return file;
			return null;
		}

		/// <summary>
		/// A text file under the resources folder as a TextAsset; for a component type, the template
		/// of that name, or one made from a data file whose keys are the component's field names.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			string file = Find(path);
			if (type == typeof(TextAsset)) return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) };
			Object prefab;
			if (!Engine.prefabs.TryGetValue(path, out prefab) && file != null)
			{
				GameObject go = Engine.Template(path);
				Component c = go.AddComponent(type);
				var options = new JsonSerializerOptions { IncludeFields = true };
				foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
				{
					var f = type.GetField(p.Name);
					f.SetValue(c, JsonSerializer.Deserialize(p.Value.GetRawText(), f.FieldType, options));
				}
				prefab = go;
			}
			var template = prefab as GameObject;
			if (template == null || type == typeof(GameObject)) return template;
			return template.GetComponent(type);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return time; } }
	}

	public struct Touch
	{
		public Vector2 position;
	}

	/// <summary>
	/// Key and mouse state that the host sets for a frame.
	/// </summary>
	public static class Input
	{
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
		public static bool mouseHeld;
		public static bool mouseReleased;
		public static Vector3 mousePosition;
		public static int touchCount { get { return 0; } }

		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !heldBefore.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseReleased; }
		public static Touch GetTouch(int index) { return new Touch(); }

		internal static void EndFrame()
		{
			heldBefore.Clear();
			heldBefore.UnionWith(keys);
			keys.Clear();
			mouseReleased = false;
		}
	}

	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
	}

	public class Camera : Behaviour
	{
		public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }

		/// <summary>
		/// Screen pixels to world units around the camera, 20 pixels a unit.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			return transform.position + new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z) / 20f;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class GUI
	{
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void Label(Rect position, string text) { }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Names of the clips heard (played on a source that is not muted), in order; the host shows them.
		/// </summary>
		public static readonly List<string> played = new List<string>();

		public AudioClip clip;
		public bool loop;
		public bool mute;

		public void PlayOneShot(AudioClip clip) { if (!mute && clip != null) played.Add(clip.name); }
		public void Play() { PlayOneShot(clip); }
		public void Stop() { }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class Renderer : Component
	{
		public string sortingLayerName;
		public int sortingOrder;
	}

	public class ParticleSystem : Component { }

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public static class Social
	{
		public static ISocialPlatform Active { get; set; }
		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (Active == null) callback(false);
			else Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (Active == null) callback(false);
			else Active.ReportScore(score, board, callback);
		}

		public static void ShowLeaderboardUI() { if (Active != null) Active.ShowLeaderboardUI(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowLeaderboardUI();
	}
}
