/*
 * Holds a layered tile board for a pair-matching game, in which each layer is a columns-by-rows
 * grid and every tile fills a 2x2 block of cells anchored at its own x, y. NewBoard reads a layout
 * of x, y, z triples and creates the tiles. ShuffleSolvableBoard then redeals their types by
 * lifting off free pairs one at a time. IsTileFree is the single freeness rule used by highlights,
 * dead-board checks and solution checks. The tiles set and the grids must stay in step, and
 * MarkGrids does all grid writes for UpdateTile, DestroyTile and the shuffle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Board : Singleton<Board>
{
	public Transform anchor;

	public int columns = 40;
	public int rows = 20;
	public int layers = 8;

	public int baseLayer = 10;
	public int totalTypes = 42;

	/// <summary>
	/// One Tile[columns, rows] per layer, indexed [z][x, y]; a tile's reference sits in all four
	/// cells of its 2x2 footprint.
	/// </summary>
	public List<Tile[,]> grids;

	/// <summary>
	/// Live tiles on the board; ShuffleSolvableBoard empties it while simulating play and then
	/// swaps in a full copy.
	/// </summary>
	public HashSet<Tile> tiles = new HashSet<Tile>();

	public Vector3 cellSize;
	public Vector3 cellOffset;

	public Tile tilePrefab;
	
	public Transform center;

	public float factor;
	/// <summary>
	/// Pair count of the last layout NewBoard dealt.
	/// </summary>
	public int total;
	public int bg;
	public int tileStyle;
	
	Vector3 anchorPos;

	BoardController _controller;
	public BoardController controller
	{
		get
		{
			if(_controller == null)
			{
				_controller = GetComponent<BoardController>();
			}
			return _controller;
		}
	}

	void Update()
	{
	}

	/// <summary>
	/// DestroyTile also nulls each tile's grid cells; with clearGrids the per-layer arrays are
	/// rebuilt from the current size.
	/// </summary>
	public void Clear(bool clearGrids = false)
	{
		foreach(Tile t in tiles)
		{
			DestroyTile(t);
		}
		tiles.Clear();

		if(clearGrids)
		{
			grids = new List<Tile[,]>();
			for (int l = 0; l < layers; l++)
			{
				grids.Add(new Tile[columns, rows]);
			}
		}
	}

	/// <summary>
	/// Returns null for any coordinate outside the grid, so edge-neighbour checks need no bounds
	/// test of their own.
	/// </summary>
	public Tile GetTile(int x, int y, int z)
	{
		if (x < 0 || x >= columns) return null;
		if (y < 0 || y >= rows) return null;
		if (z < 0 || z >= layers) return null;
		return grids[z][x, y];
	}

	public void NewTile(int x, int y, int z, int type)
	{
		tiles.Add(CreateTile(x, y, z, type));
	}

	public void RemoveTile(Tile tile)
	{
		DestroyTile(tile);
		tiles.Remove(tile);
	}

	/// <summary>
	/// The old footprint is not cleared here, so callers pass the tile's own x, y, z or clear it
	/// first.
	/// </summary>
	public void UpdateTile(Tile tile, int x, int y, int z, int type)
	{
		tile.transform.parent = anchor;
		tile.transform.localPosition = GetPosition(x, y, z);
		tile.transform.localScale = Vector3.one;
		tile.Type = type;
		tile.x = x;
		tile.y = y;
		tile.z = z;
		tile.SetLayer(GetLayer(x, y, z));
		MarkGrids(x, y, z, tile);
	}

	public Tile CreateTile(int x, int y, int z, int type)
	{
		Tile tile = Instantiate(tilePrefab) as Tile;
		UpdateTile(tile, x, y, z, type);
		tile.bg = bg;
		tile.style = tileStyle;
		tile.UpdateBackground();
		return tile;
	}

	/// <summary>
	/// Does not remove the tile from tiles; Clear and RemoveTile do that.
	/// </summary>
	public void DestroyTile(Tile tile)
	{
		tile.dead = true;
		MarkGrids(tile.x, tile.y, tile.z, null);
		Destroy(tile.gameObject);
	}

	/// <summary>
	/// Writes (x, y), (x+1, y), (x, y+1) and (x+1, y+1), so x must be below columns - 1 and y below
	/// rows - 1.
	/// </summary>
	public void MarkGrids(int x, int y, int z, Tile tile)
	{
		grids[z][x, y] = tile;
		grids[z][x + 1, y] = tile;
		grids[z][x, y + 1] = tile;
		grids[z][x + 1, y + 1] = tile;
	}

	/// <summary>
	/// A larger y sits lower because y is subtracted from rows; each layer adds one cellOffset, so
	/// z = 2 adds 2 * cellOffset.
	/// </summary>
	public Vector3 GetPosition (int x, int y, int z)
	{
		return new Vector3 (x * cellSize.x, (rows - y) * cellSize.y) + z * cellOffset;
	}

	/// <summary>
	/// Free means no higher layer covers any of the four cells, and either the whole left column (x
	/// - 1) or the whole right column (x + 2) is empty in both rows on the tile's own layer.
	/// </summary>
	public bool IsTileFree(Tile tile)
	{
		for (int z = tile.z + 1; z < layers; z++)
		{
			if (GetTile(tile.x, tile.y, z) != null) return false;
			if (GetTile(tile.x + 1, tile.y, z) != null) return false;
			if (GetTile(tile.x, tile.y + 1, z) != null) return false;
			if (GetTile(tile.x + 1, tile.y + 1, z) != null) return false;
		}
		if (GetTile(tile.x - 1, tile.y, tile.z) == null && GetTile(tile.x - 1, tile.y + 1, tile.z) == null) return true;
		if (GetTile(tile.x + 2, tile.y, tile.z) == null && GetTile(tile.x + 2, tile.y + 1, tile.z) == null) return true;
		return false;
	}

	/// <summary>
	/// Draw order grows by 4 per step of x + y and by rows * columns * 3 per layer. With 40 by 20
	/// and baseLayer 10, tile (2, 3, 1) gets 5*4 + 2400 + 10 = 2430.
	/// </summary>
	public int GetLayer(int x, int y, int z)
	{
		return (x + y) * 4 + z * rows * columns * 3 + baseLayer;
	}

	public void SetSize(int c, int r, int l)
	{
		columns = c;
		rows = r;
		layers = l;

		grids = new List<Tile[,]>();
		for (int i = 0; i < layers; i++)
		{
			grids.Add(new Tile[columns, rows]);
		}
	}

	public void UpdateHighlights(bool noCheck = false)
	{
		foreach(Tile t in tiles)
		{
			t.IsSelectable = noCheck ? true : IsTileFree(t);
		}
	}

	public bool IsDead()
	{
		int count = 0;
		foreach(Tile t in tiles)
		{
			if(IsTileFree(t)) count ++;
		}
		if(count == 1) return true;
		return false;
	}

	/// <summary>
	/// layout holds one x, y, z triple per tile, so layout.Length / 6 is the pair count k; note the
	/// parameter order differs from SetSize.
	/// </summary>
	public void NewBoard(int[] layout, int layers, int rows, int columns)
	{
		// Generate a Shuffle Matching Game
		Clear(false);
		
		SetSize(columns, rows, layers);
		
		int k = layout.Length / 6;

		Debug.Log(layout.Length);

		total = k;

		// Type count grows with k^0.75 and shrinks with more layers. For k = 72 and layers = 5,
		// 72^0.75 * 40^0.25 ≈ 62.2, and dividing by 1.8 + 4/5 = 2.6 gives 23.
		int n = (int)(Mathf.Min(Mathf.Pow(k, 0.75f) * Mathf.Pow(40, 0.25f), k) / (1.8f + (layers - 1) / 5f) );

		n = Mathf.Min (n, totalTypes);

		Debug.Log(string.Format("k={0} layers={1} n={2}", k, layers, n));

		int[] types = new int[totalTypes];
		int[] cs = new int[k * 2];

		for(int i = 0; i < totalTypes; i++) types[i] = i + 1;
		for (int i = 0; i < totalTypes; i++)
		{
			int tmp = types[i];
			int j = Utils.RandomRange(0, totalTypes - 1);
			types[i] = types[j];
			types[j] = tmp;
		}
		
		// Slots pair up and cycle through the first n shuffled types, so with n = 3 they read t0,
		// t0, t1, t1, t2, t2, t0, and so on; every type count stays even.
		for(int i = 0; i < cs.Length; i ++)
		{
			cs[i] = types[(i / 2) % n];
		}
		for (int i = 0; i < cs.Length; i++)
		{
			int temp = cs[i];
			int j = Utils.RandomRange(0, cs.Length - 1);
			cs[i] = cs[j];
			cs[j] = temp;
		}
		// These types are provisional, because ShuffleSolvableBoard redeals them.
		for(int i = 0; i < layout.Length; i += 3)
		{
			NewTile(layout[i], layout[i+1], layout[i+2], cs[i / 3]);
		}

		ShuffleSolvableBoard();
		
		UpdateHighlights();

		AlignCenter();
	}

	/// <summary>
	/// Plays the game backwards: each pass gives two free tiles the next pair's type and lifts them
	/// off, and at the end every tile is restored.
	/// </summary>
	public void ShuffleSolvableBoard()
	{
		UpdateHighlights();
		
		List<int> cs = new List<int>();
		
		// A type is added on each odd count, so cs holds one entry per pair; a type with 4 tiles
		// adds 2.
		int[] counts = new int[totalTypes];
		foreach(Tile t in tiles)
		{
			counts[t.Type - 1] += 1;
			if(counts[t.Type - 1] % 2 != 0)
			{
				cs.Add(t.Type);
			}
		}
		
		Utils.Shuffle(cs);
		
		// This copy is needed because the loop removes tiles from the live set.
		HashSet<Tile> vBoard = new HashSet<Tile>();
		foreach(Tile t in tiles)
		{
			vBoard.Add(t);
		}
		
		for(int i = 0; i < cs.Count; i ++)
		{
			List<Tile> selectable = new List<Tile>();
			foreach(Tile t in tiles)
			{
				if(IsTileFree(t)) selectable.Add(t);
			}
			// With fewer than two free tiles left, the remaining pair types go to random pairs of
			// all remaining tiles without checking freeness.
			if(selectable.Count < 2)
			{
				List<Tile> ts = new List<Tile>(tiles);
				Utils.Shuffle(ts);
				for(int j = 0; j < ts.Count; j += 2)
				{
					ts[j].Type = cs[i];
					ts[j+1].Type = cs[i];
					i ++;
				}
				break;
			}
			else
			{
				Utils.Shuffle(selectable);
				selectable[0].Type = cs[i];
				selectable[1].Type = cs[i];
				// Clearing these footprints frees the tiles beneath and beside them, so the next
				// pass sees the board as it would be after this match.
				MarkGrids(selectable[0].x, selectable[0].y, selectable[0].z, null);
				MarkGrids(selectable[1].x, selectable[1].y, selectable[1].z, null);
				tiles.Remove(selectable[0]);
				tiles.Remove(selectable[1]);
				UpdateHighlights();
			}
		}
		
		// UpdateTile re-marks every footprint cleared during the simulation and redraws the new
		// types.
		tiles = vBoard;
		foreach(Tile t in tiles)
		{
			UpdateTile(t, t.x, t.y, t.z, t.Type);
		}
	}

	/// <summary>
	/// Centres the renderer box under center by moving anchor. It shrinks center uniformly if the
	/// box exceeds (native height - 70) / 20 or native width / 20, and never scales above 1.
	/// </summary>
	public void AlignCenter()
	{
		Bounds bounds = GetRendererBoundsInChildren(center, anchor);

		anchor.localPosition = anchor.localPosition - bounds.center;

		float xScale = 1;
		float yScale = 1;

		if(bounds.size.y > (tk2dCamera.Instance.nativeResolutionHeight - 70 ) / 20) yScale = (tk2dCamera.Instance.nativeResolutionHeight - 70 ) / 20 / bounds.size.y;

		if(bounds.size.x > (tk2dCamera.Instance.nativeResolutionWidth  ) / 20) xScale = tk2dCamera.Instance.nativeResolutionWidth / 20 / bounds.size.x;

		center.localScale = new Vector3(Mathf.Min(xScale, yScale), Mathf.Min(xScale, yScale), 1f);

		Debug.Log(bounds);
	}

	/// <summary>
	/// Each tile snaps to the centre point, keeping its depth, and tweens back to its grid
	/// position.
	/// </summary>
	public IEnumerator PlayShowBoard()
	{
		float duration = 0.5f;
		Vector3 pos = anchor.InverseTransformPoint(center.position);
		pos.z = 0;

		foreach(Tile t in tiles)
		{
			float z = t.transform.localPosition.z;
			t.transform.localPosition = pos;
			Vector3 pos2 = GetPosition(t.x, t.y, t.z);
			pos2.z = z;
			Holoville.HOTween.HOTween.To(t.transform, duration, "localPosition", pos2);
		}

		yield return new WaitForSeconds(duration);

	}

	public IEnumerator PlayHideBoard()
	{
		float duration = 0.5f;
		Vector3 pos = anchor.InverseTransformPoint(center.position);
		pos.z = 0;

		foreach(Tile t in tiles)
		{
			pos.z = t.transform.localPosition.z;
			Holoville.HOTween.HOTween.To(t.transform, duration, "localPosition", pos);
		}
		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// Returns true as soon as two free tiles share a type, which means a move exists.
	/// </summary>
	public bool CheckSolution()
	{
		int[] counts = new int[totalTypes];
		foreach(Tile t in tiles)
		{
			if (IsTileFree(t))
			{
				counts[t.Type - 1]++;
				if(counts[t.Type - 1] > 1) return true;
			}
		}
		return false;
	}

	public void UpdateTilesBg()
	{
		foreach(Tile t in tiles)
		{
			t.bg = bg;
			t.style = tileStyle;
			t.UpdateBackground();
		}
	}

	#region Util

	static Vector3[] boxExtents = {
		new Vector3(-1.0f, -1.0f, -1.0f),
		new Vector3(1.0f, -1.0f, -1.0f),
		new Vector3(-1.0f, 1.0f, -1.0f),
		new Vector3(1.0f, 1.0f, -1.0f),
		new Vector3(-1.0f, -1.0f, 1.0f),
		new Vector3(1.0f, -1.0f, 1.0f),
		new Vector3(-1.0f, 1.0f, 1.0f),
		new Vector3(1.0f, 1.0f, 1.0f)};
	
	/// <summary>
	/// Each mesh's eight bounds corners are mapped into root space to widen minMax. When
	/// includeAllChildren is false, children with a collider are skipped along with their subtrees.
	/// </summary>
	static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
	{
		if (ignoreItems.Contains(t) == false)
		{
			MeshFilter mf = t.GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null)
			{
				Bounds b = mf.sharedMesh.bounds;
				Matrix4x4 localToRootTransform = rootWorldToLocal * t.localToWorldMatrix;
				
				for (int iCorner = 0; iCorner < 8; ++iCorner)
				{
					Vector3 localSpaceCorner = b.center + Vector3.Scale(b.extents, boxExtents[iCorner]);
					Vector3 rootSpaceCorner = localToRootTransform.MultiplyPoint(localSpaceCorner);
					minMax[0] = Vector3.Min(minMax[0], rootSpaceCorner);
					minMax[1] = Vector3.Max(minMax[1], rootSpaceCorner);
				}
			}
			
			for (int iChild = 0; iChild < t.childCount; ++iChild)
			{
				Transform child = t.GetChild(iChild);
				if (!includeAllChildren && child.collider != null)
				{
					continue;
				}
				GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
			}
		}
	}
	
	/// <summary>
	/// If no mesh is found, the sentinels stay unchanged and a zero-size Bounds at the origin is
	/// returned.
	/// </summary>
	static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
	{
		Vector3 maxFloatValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		Vector3 minFloatValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3[] minMax = new Vector3[2] { minFloatValue, maxFloatValue };
		GetRendererBoundsInChildren(root.worldToLocalMatrix, minMax, ignoreItems, transform, includeAllChildren);
		
		Bounds resultBounds = new Bounds();
		if (minMax[0] != minFloatValue && minMax[1] != maxFloatValue)
		{
			resultBounds.SetMinMax(minMax[0], minMax[1]);
		}
		return resultBounds;
	}
	
	/// <summary>
	/// computes a bounding box of all meshes attached to children of this object 
	/// </summary>
	/// <param name="transform">the transform under which the bounding box is to be computed</param>
	/// <returns>the bounding box</returns>
	public static Bounds GetRendererBoundsInChildren(Transform root, Transform transform)
	{
		return GetRendererBoundsInChildren(root, new HashSet<Transform>(), transform, true);
	}
	#endregion
}
