// The host program: starts the game on the engine stand-in, runs its frames and turns typed lines into
// input, one command a line; `show` prints the scene as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lanroro;
using UnityEngine;

public static class Host
{
	/// <summary>
	/// Seconds of frames run after each command, well under the combo time.
	/// </summary>
	public const float Step = 1f;

	static void Main(string[] args)
	{
		// The save folder comes from the first argument if given, else the TILES_SAVE environment
		// variable, else a tiles-save folder under the temp path.
		string folder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TILES_SAVE")
			?? Path.Combine(Path.GetTempPath(), "tiles-save");
		Start(folder);
		Console.WriteLine(Do("show"));
		string line;
		// Input ends at end of stream or at a line that is "quit" once trimmed; a command whose
		// output is empty prints nothing.
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			string output = Do(line);
			if (output.Length > 0) Console.WriteLine(output);
		}
	}

	/// <summary>
	/// A fresh engine whose saved files go to folder; loads scene 0 as the engine's start does.
	/// </summary>
	public static void Start(string folder)
	{
		Directory.CreateDirectory(folder);
		// Set before the engine is reset and scene 0 loads, because SecurityFile and
		// FastSecurityFile build their paths from it when they are constructed.
		Application.persistentDataPath = folder;
		Engine.Reset();
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Run(Step);
	}

	/// <summary>
	/// Runs one typed command and gives its text, or "" for none. Commands that change the game
	/// (click, tile, swipe, key) are followed by Step seconds of frames; show, wait and preview
	/// return at once. A missing word (such as "tile 1 2" with no z) or a number or key name that
	/// does not parse is caught and reported as "error: " plus the message.
	/// </summary>
	public static string Do(string line)
	{
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		try
		{
			string output = "";
			switch (words[0])
			{
				case "show": return Show();
				case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); return "";
				case "preview": return Preview(int.Parse(words[1]), int.Parse(words[2]));
				case "click": output = Click(string.Join(" ", words.Skip(1))); break;
				case "tile": output = PressTile(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])); break;
				case "swipe": output = Swipe(int.Parse(words[1])); break;
				case "key":
					// The key name must be a KeyCode member such as Escape; one frame runs with it
					// in Input.keys before the usual Step.
					Input.keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
					Engine.Frame();
					break;
				default: return "unknown command: " + words[0];
			}
			Engine.Run(Step);
			return output;
		}
		catch (Exception e)
		{
			return "error: " + e.Message;
		}
	}

	/// <summary>
	/// Active objects in scene order; a name that several share gets #1, #2, ... in that order.
	/// </summary>
	static List<KeyValuePair<string, GameObject>> Visible()
	{
		var found = new List<KeyValuePair<string, GameObject>>();
		Action<GameObject> walk = null;
		walk = go =>
		{
			// Inactive objects and tiles are skipped together with everything under them; tiles
			// are listed separately by Show.
			if (!go.activeInHierarchy || go.GetComponent<Tile>() != null) return;
			found.Add(new KeyValuePair<string, GameObject>(go.name, go));
			// A UI item ends the walk, so its children are not listed on their own but appear in
			// its line through Looks with deep set.
			if (go.GetComponent<tk2dUIItem>() != null) return;
			for (int i = 0; i < go.transform.childCount; i++) walk(go.transform.GetChild(i).gameObject);
		};
		foreach (GameObject go in Engine.Objects) if (go.transform.parent == null) walk(go);
		var labeled = new List<KeyValuePair<string, GameObject>>();
		foreach (var pair in found)
		{
			int count = found.Count(p => p.Key == pair.Key);
			// The index counts earlier entries with the same name, so three objects named Button
			// become Button#1, Button#2 and Button#3 in walk order, while a name used once stays
			// bare.
			int index = labeled.Count(p => p.Value.name == pair.Key) + 1;
			labeled.Add(new KeyValuePair<string, GameObject>(count > 1 ? pair.Key + "#" + index : pair.Key, pair.Value));
		}
		return labeled;
	}

	/// <summary>
	/// The texts and sprite names an object shows, with those of everything under it when deep.
	/// </summary>
	static string Looks(GameObject go, bool deep)
	{
		var parts = new List<string>();
		tk2dTextMesh mesh = go.GetComponent<tk2dTextMesh>();
		TextMesh plain = go.GetComponent<TextMesh>();
		// A plain TextMesh is used only when there is no tk2dTextMesh.
		string text = mesh != null ? mesh.text : plain != null ? plain.text : null;
		if (!string.IsNullOrEmpty(text)) parts.Add("\"" + text + "\"");
		tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
		if (sprite != null && sprite.CurrentSprite.name.Length > 0) parts.Add("<" + sprite.CurrentSprite.name + ">");
		if (deep)
			for (int i = 0; i < go.transform.childCount; i++)
				if (go.transform.GetChild(i).gameObject.activeInHierarchy) parts.Add(Looks(go.transform.GetChild(i).gameObject, true));
		// Children that show nothing give "", which is dropped here so no double spaces appear; a
		// button labelled Play on sprite btn gives "Play" in quotes followed by <btn>.
		return string.Join(" ", parts.Where(p => p.Length > 0));
	}

	static string Show()
	{
		var sb = new StringBuilder("scene: " + Application.loadedLevelName + "\n");
		foreach (var pair in Visible())
		{
			tk2dUIItem item = pair.Value.GetComponent<tk2dUIItem>();
			string looks = Looks(pair.Value, item != null);
			if (item != null)
			{
				Collider collider = pair.Value.GetComponent<Collider>();
				// Buttons appear in brackets under the name that Click takes, marked (off) when
				// their collider is disabled; other objects appear only if they show a text or
				// sprite.
				sb.AppendLine("[" + pair.Key + "]" + (collider != null && !collider.enabled ? " (off)" : "") + (looks.Length > 0 ? " " + looks : ""));
			}
			else if (looks.Length > 0) sb.AppendLine(pair.Key + ": " + looks);
		}
		Board board = Board.Instance;
		// Dead tiles are left out; the rest sort by layer z, then row y, then column x. With no
		// Board instance every tile reads as blocked.
		foreach (Tile t in UnityEngine.Object.FindObjectsOfType<Tile>().Where(t => !t.dead).OrderBy(t => t.z).ThenBy(t => t.y).ThenBy(t => t.x))
			sb.AppendLine(string.Format("tile {0} {1} {2} type {3} {4}{5}", t.x, t.y, t.z, t.Type,
				board != null && board.IsTileFree(t) ? "free" : "blocked", t.IsSelected ? " selected" : ""));
		if (BannerAds.visible) sb.AppendLine("banner shown");
		foreach (string clip in AudioSource.played) sb.AppendLine("sound: " + clip);
		foreach (string url in Application.openedURLs) sb.AppendLine("url: " + url);
		// Sounds and URLs are cleared once listed, so each show reports only those since the
		// previous show.
		AudioSource.played.Clear();
		Application.openedURLs.Clear();
		return sb.ToString().TrimEnd();
	}

	static string Click(string name)
	{
		foreach (var pair in Visible())
		{
			if (pair.Key != name || pair.Value.GetComponent<tk2dUIItem>() == null) continue;
			// Objects with this label but no tk2dUIItem are passed over; Press giving false means
			// the button is off.
			return pair.Value.GetComponent<tk2dUIItem>().Press() ? "" : "button is off: " + name;
		}
		return "no button: " + name;
	}

	static string PressTile(int x, int y, int z)
	{
		foreach (Tile t in UnityEngine.Object.FindObjectsOfType<Tile>())
			if (!t.dead && t.x == x && t.y == y && t.z == z) return t.GetComponent<tk2dUIItem>().Press() ? "" : "tile is off";
		return "no tile there";
	}

	/// <summary>
	/// Drags the package pages by that many pages (positive: to the next ones) and lets go, as a
	/// finger would: down, ten frames of moving, a still moment, up.
	/// </summary>
	static string Swipe(int pages)
	{
		SwipeControl2 swipe = UnityEngine.Object.FindObjectOfType<SwipeControl2>();
		if (swipe == null) return "nothing to swipe";
		// The drag starts at the screen centre, 480 by 640 halved to (480, 320) with the default
		// screen size.
		Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		Input.mouseHeld = true;
		swipe.OnDown();
		for (int i = 0; i < 10; i++)
		{
			// Ten steps of 2 × pages × partWidth pixels move 20 × pages × partWidth pixels left in
			// all, which at the camera's 20 pixels a unit is pages × partWidth world units; a
			// negative count drags right.
			Input.mousePosition.x -= pages * swipe.partWidth * 20 / 10;
			Engine.Frame();
		}
		Engine.Run(0.2f);
		Input.mouseHeld = false;
		// OnUp is called directly as well as flagging the release; Input.EndFrame clears
		// mouseReleased again.
		Input.mouseReleased = true;
		swipe.OnUp();
		return "";
	}

	/// <summary>
	/// The stage preview: a ScreenshotBoard built from the stage's layout, listed, then removed.
	/// </summary>
	static string Preview(int pack, int stage)
	{
		StageDesc desc = GameModel.Instance.GetStage(pack, stage);
		var data = (List<object>)Json.Deserialize(((TextAsset)Resources.Load(desc.name, typeof(TextAsset))).text);
		// The fourth entry of the stage data is a list of lists of numbers, flattened in order
		// into one array; the first three entries are passed to NewBoard in reverse order.
		int[] layout = ((List<object>)data[3]).SelectMany(cell => ((List<object>)cell).Select(Convert.ToInt32)).ToArray();
		var go = new GameObject("preview");
		ScreenshotBoard preview = go.AddComponent<ScreenshotBoard>();
		preview.center = new GameObject("center").transform;
		preview.center.parent = go.transform;
		preview.anchor = new GameObject("anchor").transform;
		preview.anchor.parent = preview.center;
		preview.tilePrefab = (Tile)Resources.Load("Tile", typeof(Tile));
		preview.cellSize = new Vector3(1f, 1.3f, 0);
		preview.NewBoard(layout, Convert.ToInt32(data[2]), Convert.ToInt32(data[1]), Convert.ToInt32(data[0]));
		var sb = new StringBuilder(string.Format("preview {0}: {1} tiles", desc.name, preview.tiles.Count));
		foreach (Tile t in preview.tiles.OrderBy(t => t.z).ThenBy(t => t.y).ThenBy(t => t.x))
			sb.Append(string.Format("\ntile {0} {1} {2} {3}", t.x, t.y, t.z, preview.IsTileFree(t) ? "free" : "blocked"));
		UnityEngine.Object.Destroy(go);
		// Unity's Destroy waits for the end of the frame; one frame is run here after it.
		Engine.Frame();
		return sb.ToString();
	}
}
