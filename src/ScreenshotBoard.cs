/*
 * Builds and lays out a board of tiles in a 3D grid indexed [layer, column, row], where every tile
 * covers a 2x2 block of cells on its layer. NewBoard clears the old tiles, resizes the grid,
 * creates tiles from a flat coordinate list, works out which tiles can be picked, and then
 * recenters and scales the board to fit the camera. Each tile is tracked in two places: the tiles
 * set and the grids array. CreateTile and DestroyTile keep the two in step through MarkGrids.
 * IsTileFree reads grids to decide whether a tile can be picked, and the show and hide coroutines
 * tween the tiles to or from the center point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenshotBoard : Singleton<ScreenshotBoard>
{
	/// <summary>
	/// Sign multipliers for the eight corners of a box; scaling a mesh's extents by each one gives
	/// every corner of its bounds.
	/// </summary>
	private static readonly Vector3[] boxExtents = new Vector3[] {
		new Vector3(-1,-1,-1),
		new Vector3(1,-1,-1),
		new Vector3(-1,1,-1),
		new Vector3(1,1,-1),
		new Vector3(-1,-1,1),
		new Vector3(1,-1,1),
		new Vector3(-1,1,1),
		new Vector3(1,1,1)
	};
	
	public Transform anchor;
	public int columns = 40;
	public int rows = 20;
	public int layers = 8;
	/// <summary>
	/// Indexed [z, x, y]. It is allocated by SetSize or Clear(true) and must exist before any tile
	/// is marked in it.
	/// </summary>
	public Tile[,,] grids;
	
	public Vector3 cellSize;
	public Vector3 cellOffset;
	public Tile tilePrefab;
	
	public Transform center;
	public float factor;
	public int total;
	public int totalTypes = 42;
	public int bg;
	public int baseLayer = 10;
	
	private Vector3 anchorPos;
	
	public HashSet<Tile> tiles = new HashSet<Tile>();

	private BoardController _controller;
	public BoardController controller {
		get {
			if(_controller == null) {
				_controller = GetComponent<BoardController>();
			}
			return _controller;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// DestroyTile nulls each tile's cells but leaves the set alone, so the loop is safe and the
	/// set is emptied afterwards. clearGrids reallocates the array at the current size.
	/// </summary>
	public void Clear(bool clearGrids = false) {
		foreach(Tile t in tiles) {
			DestroyTile(t);
		}
		tiles.Clear();

		if(clearGrids) {
			grids = new Tile[layers, columns, rows];
		}
	}
	
	/// <summary>
	/// Out-of-range coordinates return null, so neighbour checks at the board edge count as empty;
	/// for example x = -1 or x = columns gives null.
	/// </summary>
	public Tile GetTile(int x, int y, int z) {
		if(x<0 || x>=columns) return null;
		if(y<0 || y>=rows) return null;
		if(z<0 || z>=layers) return null;
		
		return grids[z, x, y];
	}

	
	public void NewTile(int x, int y, int z, int type, int bg) {
		tiles.Add(CreateTile(x, y, z, type, bg));
	}
	
	public void RemoveTile(Tile tile) {
		DestroyTile(tile);
		tiles.Remove(tile);
	}
	
	/// <summary>
	/// The tile is written into its new cells here; cells it covered before are left as they are.
	/// </summary>
	public void UpdateTile(Tile tile, int x, int y, int z, int type) {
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
	
	public Tile CreateTile(int x, int y, int z, int type, int bg) {
		Tile tile = Instantiate(tilePrefab) as Tile;
		UpdateTile(tile, x, y, z, type);
		tile.bg = bg;
		tile.UpdateBackground();

		return tile;
	}
	
	public void DestroyTile(Tile tile) {
		tile.dead = true;
		MarkGrids(tile.x, tile.y, tile.z, null);
		Destroy(tile.gameObject);
	}
	
	/// <summary>
	/// Writes the 2x2 footprint, so x must be below columns-1 and y below rows-1, or the array
	/// index throws.
	/// </summary>
	public void MarkGrids(int x, int y, int z, Tile tile) {
		grids[z, x, y] = tile;
		grids[z, x+1, y] = tile;
		grids[z, x, y+1] = tile;
		grids[z, x+1, y+1] = tile;
	}
	
	/// <summary>
	/// The y axis is flipped so that row 0 is at the top, and each layer is shifted by cellOffset.
	/// For example, with cellSize (2,3), rows 20 and tile (1,2,1) the result is
	/// (2,54,0)+cellOffset.
	/// </summary>
	public Vector3 GetPosition(int x, int y, int z) {
		return new Vector3(x*cellSize.x, (rows-y)*cellSize.y)+cellOffset*z;
	}
	
	/// <summary>
	/// A tile is free when no cell of its footprint is filled on any higher layer, and either both
	/// left cells (x-1) or both right cells (x+2) on its own layer are empty.
	/// </summary>
	public bool IsTileFree(Tile tile) {
		for(int i=tile.z+1;i<layers;i++) {
			if(GetTile(tile.x, tile.y, i) != null) return false;
			if(GetTile(tile.x+1, tile.y, i) != null) return false;
			if(GetTile(tile.x, tile.y+1, i) != null) return false;
			if(GetTile(tile.x+1, tile.y+1, i) != null) return false;
		}
		
		if(GetTile(tile.x-1, tile.y, tile.z) == null && GetTile(tile.x-1, tile.y+1, tile.z) == null) return true;
		
		if(GetTile(tile.x+2, tile.y, tile.z) == null && GetTile(tile.x+2, tile.y+1, tile.z) == null) return true;
		
		return false;
	}
	
	/// <summary>
	/// Sorting order grows with x+y inside a layer and jumps by rows*columns*3 per layer. For
	/// example, with 40x20, baseLayer 10 and (3,2,1): 20+2400+10 = 2430.
	/// </summary>
	public int GetLayer(int x, int y, int z) {
		return (x+y)*4+z*rows*columns*3 + baseLayer;
	}
	
	/// <summary>
	/// Reallocating discards every cell reference the old array held.
	/// </summary>
	public void SetSize(int c, int r, int l) {
		columns = c;
		rows = r;
		layers = l;
		
		grids = new Tile[layers, columns, rows];
	}
	
	public void UpdateHighlights(bool noCheck = false) {
		foreach(Tile tile in tiles) {
			tile.IsSelectable = noCheck ? true : IsTileFree(tile);
		}
	}
	
	/// <summary>
	/// True only when exactly one tile is free; zero free tiles gives false.
	/// </summary>
	public bool IsDead() {
		int left = 0;
		foreach(Tile tile in tiles) {
			if(IsTileFree(tile)) left++;
		}
		
		if(left == 1) return true;
		return false;
	}
	
	/// <summary>
	/// Layout is a flat list of x,y,z triples; the tile type is the array index modulo totalTypes,
	/// plus one, so preview types are arbitrary.
	/// </summary>
	public void NewBoard(int[] layout, int layers, int rows, int columns) {
		// Clear runs before SetSize so that the old grid is still the one whose cells get nulled.
		// The layout length must be a multiple of 3. i steps by 3, so with totalTypes 42 the
		// triples at i = 0, 3 and 42 get types 1, 4 and 1.
		Clear(false);
		SetSize(columns, rows, layers);

		for(int i = 0; i < layout.Length; i+=3) {
			NewTile(layout[i], layout[i+1], layout[i+2], i % totalTypes + 1, bg);
		}
		UpdateHighlights(false);

		AlignCenter();
	}
	
	/// <summary>
	/// Shifts the anchor by the bounds center measured in anchor space, then scales center
	/// uniformly, only ever down. For example, height 670 gives a limit of 30, so size.y 40 gives
	/// 0.75; width 800 gives 40, so size.x 50 gives 0.8; the smaller value, 0.75, is used.
	/// </summary>
	public void AlignCenter() {
		Bounds b = GetRendererBoundsInChildren(center, anchor);
		anchor.localPosition = anchor.localPosition - b.center;
		
		float scaleX = 1, scaleY = 1;

		if(b.size.y > (tk2dCamera.Instance.nativeResolutionHeight-70)/20) {
			scaleY = (tk2dCamera.Instance.nativeResolutionHeight-70)/20 / b.size.y;
		}
		
		if(b.size.x > tk2dCamera.Instance.nativeResolutionWidth/20) {
			scaleX = tk2dCamera.Instance.nativeResolutionWidth/20 / b.size.x;
		}
		
		center.localScale = new Vector3(Mathf.Min(scaleX, scaleY), Mathf.Min(scaleX, scaleY), 1);
		
		Debug.Log(b);
		
	}
	
	/// <summary>
	/// Each tile jumps to the center point at depth 0 and tweens back to its grid spot at its
	/// original z. The coroutine then waits for the tween duration.
	/// </summary>
	public IEnumerator PlayShowBoard() {
		float duration = 0.5f;
		Vector3 pos = anchor.InverseTransformPoint(center.position);
		pos.z = 0;
		foreach(Tile tile in tiles) {
			float oz = tile.transform.localPosition.z;

			tile.transform.localPosition = pos;
			
			Vector3 pos2 = GetPosition(tile.x, tile.y, tile.z);
			pos2.z = oz;
			Holoville.HOTween.HOTween.To(tile.transform, duration, "localPosition", pos2);
		}
		
		
		yield return new WaitForSeconds(duration);
	}

	
	/// <summary>
	/// Each tile keeps its own z while it tweens to the center point, so its depth order is kept.
	/// </summary>
	public IEnumerator PlayHideBoard() {
		float duration = 0.5f;
		Vector3 pos = anchor.InverseTransformPoint(center.position);
		pos.z = 0;
		
		foreach(Tile tile in tiles) {
			pos.z = tile.transform.localPosition.z;
			Holoville.HOTween.HOTween.To(tile.transform, duration, "localPosition", pos);
		}
		
		
		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// Returns true as soon as two free tiles share a type. Each Type must lie in 1..totalTypes to
	/// index the counts.
	/// </summary>
	public bool CheckSolution() {
		var types = new int[totalTypes];
		
		foreach(Tile tile in tiles) {
			if(IsTileFree(tile)) {
				types[tile.Type-1]++;
				if(types[tile.Type-1]>1) {
					return true;
				}
			}
		}

		return false;
	}
	
	public void UpdateTilesBg() {
		foreach(Tile tile in tiles) {
			tile.bg = bg;
			tile.UpdateBackground();
		}
	}
	
	
	/// <summary>
	/// Skips ignored transforms together with their subtrees. Each mesh's eight local bound corners
	/// are mapped into root space to widen minMax, and children that have a collider are skipped
	/// unless includeAllChildren is set.
	/// </summary>
	private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
	{
		if(!ignoreItems.Contains(t)) {
			MeshFilter meshFilter = t.GetComponent<MeshFilter>();
			if(meshFilter != null && meshFilter.sharedMesh != null)
			{
				Bounds bounds = meshFilter.sharedMesh.bounds;
				
				Matrix4x4 modelInRootSpace = rootWorldToLocal * t.localToWorldMatrix;
				
				for (int k = 0; k < 8; ++k)
				{
					// Transform each vertex
					Vector3 corner = bounds.center + Vector3.Scale(bounds.extents, boxExtents[k]);
					Vector3 globalCorner = modelInRootSpace.MultiplyPoint(corner);
					minMax[0] = Vector3.Min(minMax[0], globalCorner);
					minMax[1] = Vector3.Max(minMax[1], globalCorner);
				}
			}
			
			for(int i = 0; i<t.childCount; i++) {
				Transform child = t.GetChild(i);
				if(!includeAllChildren && child.collider != null) continue;
				GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
			}
		}
	}
	
	private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
	{
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		
		Vector3[] minMax = new Vector3[] {min,max};
		
		GetRendererBoundsInChildren(root.worldToLocalMatrix, minMax, ignoreItems, transform, includeAllChildren);
		
		Bounds bounds = new Bounds();
		// If no mesh was found, the extremes are untouched and a default zero-size Bounds is
		// returned.
		if (minMax[0] != min && minMax[1] != max)
		{
			bounds.SetMinMax(minMax[0], minMax[1]);
		}
		
		return bounds;
	}
	
	public static Bounds GetRendererBoundsInChildren(Transform root, Transform transform)
	{
		return GetRendererBoundsInChildren(root, new HashSet<Transform>(), transform, true);
	}
}
