/*
 * Drives play on the Board attached to the same object. SelectTile turns taps into selections or
 * matches, and LinkTiles plays the effects and removes a matched pair. Shuffle, Reshuffle and
 * ShowHints help a stuck player. Each change is stored in histories as an int list whose last
 * value is 0 for a full snapshot (x, y, z, Type per tile) or 1 for a single matched pair, and
 * PopHistory replays that marker. mTile1 and mTile2 carry a pair from SelectTile into LinkTiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class BoardController : Singleton<BoardController>
{
	public System.Action onTilesMatched;
	public System.Action onTilesPreMatched;

	public Tile selectedTile;

	public List<List<int>> histories;

	public Transform selectEffect;
	public Transform linkEffect;
	public Transform explodeEffect;

	public Transform scoreHUD;

	public AudioClip selectClip;
	public AudioClip wrongSelectClip;
	
	/// <summary>
	/// When set, blocked tiles can still be picked; LinkTiles turns it off.
	/// </summary>
	public bool magnifier;

	private Tile mTile1;
	private Tile mTile2;

	private int bg;

	Board _board;
	public Board board
	{
		get
		{
			if(_board == null)
			{
				_board = GetComponent<Board>();
			}
			return _board;
		}
	}

	public int totalTypes = 36;

	/// <summary>
	/// The snapshot reads board.tiles as they are now, so this must be called after the board is
	/// built.
	/// </summary>
	public void Clear()
	{
		magnifier = false;
		selectedTile = null;
		mTile1 = null;
		mTile2 = null;
		histories = new List<List<int>>();
		PushHistory();
	}

	/// <summary>
	/// A blocked tile shakes. Tapping the selected tile deselects it, a tile of another type
	/// replaces the selection, and another tile of the same type starts LinkTiles.
	/// </summary>
	public void SelectTile(Tile tile)
	{
		if(!board.IsTileFree(tile) && !magnifier)
		{
			audio.PlayOneShot(wrongSelectClip);
			HOTween.Shake(tile.transform, 0.3f, "localPosition", tile.transform.localPosition + new Vector3(0.3f, 0, 0), 0.1f, 0.12f);
			return;
		}
		if(selectedTile == tile)
		{
			tile.IsSelected = false;
			tile.StopPlaySelected();

			selectedTile = null;
		}
		else if(selectedTile == null || selectedTile.Type != tile.Type)
		{
			tile.IsSelected = true;
			if(selectedTile) 
			{
				selectedTile.IsSelected = false;
				selectedTile.StopPlaySelected();
				selectedTile = null;
			}
			selectedTile = tile;
			selectedTile.PlaySelected();

			audio.PlayOneShot(selectClip);
		}
		else
		{
			mTile1 = selectedTile;
			mTile2 = tile;

			selectedTile = null;
			tile.PlaySelected();

			audio.PlayOneShot(selectClip);

			StartCoroutine(LinkTiles());
		}
	}

	public void ShowScoreHud(int score)
	{
	}

	public IEnumerator PlayLinkEffect(Tile t1, Tile t2)
	{
		yield break;
	}

	public IEnumerator LinkTiles()
	{
		Tile tile1 = mTile1;
		Tile tile2 = mTile2;
		
		// Stops the pair being tapped again while the effect plays.
		tile1.collider.enabled = false;
		tile2.collider.enabled = false;
		
		magnifier = false;

		tile1.PlayExplode();
		tile2.PlayExplode();

		// Effects sit one cell right and one cell down from each tile, at z - 200.
		Vector3 p1 = tile1.transform.position + new Vector3(board.cellSize.x, -board.cellSize.y, -200);
		Vector3 p2 = tile2.transform.position + new Vector3(board.cellSize.x, -board.cellSize.y, -200);

		Transform e1 = Instantiate(explodeEffect) as Transform;
		e1.localScale = Vector3.one;
		e1.position = p1;
		Destroy(e1.gameObject, 5);

		Transform e2 = Instantiate(explodeEffect) as Transform;
		e2.localScale = Vector3.one;
		e2.position = p2;
		Destroy(e2.gameObject, 5);

		Transform t = Instantiate(linkEffect) as Transform;
		t.position = p1;

		if(onTilesPreMatched != null) onTilesPreMatched();
		yield return StartCoroutine(HOTween.To(t, 0.5f, "position", p2).WaitForCompletion());
		
		Destroy(t.gameObject);

		// Recorded before RemoveTile, while both tiles still hold their coordinates and types.
		PushHistory(tile1, tile2);
		board.RemoveTile(tile1);
		board.RemoveTile(tile2);

		board.UpdateHighlights();

		
		if(onTilesMatched != null) onTilesMatched();
		
		mTile1 = null;
		mTile2 = null;
		
		yield break;
	}

	/// <summary>
	/// History restarts from one snapshot, so undo cannot step back past the shuffle.
	/// </summary>
	public IEnumerator Shuffle()
	{
		foreach(Tile t in board.tiles)
		{
			t.IsSelected = false;
			t.StopPlaySelected();
		}
		selectedTile = null;

		yield return StartCoroutine(board.PlayHideBoard());

		board.ShuffleSolvableBoard();
		board.UpdateHighlights(magnifier);

		histories.Clear();
		PushHistory();

		yield return StartCoroutine(board.PlayShowBoard());
	}

	public void PushHistory()
	{
		List<int> h = new List<int>();
		foreach(Tile t in board.tiles)
		{
			h.Add(t.x);
			h.Add(t.y);
			h.Add(t.z);
			h.Add(t.Type);
		}
		h.Add(0);
		histories.Add(h);
	}
	
	public void PushHistory(Tile tile1, Tile tile2)
	{
		List<int> h = new List<int>();
		h.Add(tile1.x);
		h.Add(tile1.y);
		h.Add(tile1.z);
		h.Add(tile1.Type);
		h.Add(tile2.x);
		h.Add(tile2.y);
		h.Add(tile2.z);
		h.Add(tile2.Type);
		h.Add(1);
		histories.Add(h);
	}
	
	/// <summary>
	/// The first entry is never popped; a snapshot rebuilds the whole board, while a pair entry
	/// recreates just two tiles.
	/// </summary>
	public void PopHistory()
	{
		if(histories.Count <= 1) return;
		
		List<int> h = histories[histories.Count - 1];
		histories.RemoveAt(histories.Count - 1);
		
		int type = h[h.Count - 1];
		h.RemoveAt(h.Count - 1);
		
		if(type == 0)
		{
			board.Clear(true);
			for(int i = 0; i < h.Count; i += 4)
			{
				board.NewTile(h[i], h[i+1], h[i+2], h[i+3]);
			}
		}
		else
		{
			board.NewTile(h[0], h[1], h[2], h[3]);
			board.NewTile(h[4], h[5], h[6], h[7]);
		}
		board.UpdateHighlights();

		Debug.Log("Has Solution: " + board.CheckSolution());
	}
	
	public void ShowHints()
	{
		// Indexed by Type - 1, so it is sized by the board's totalTypes, the types it deals.
		Tile[] existing = new Tile[board.totalTypes];
		foreach(Tile t in board.tiles)
		{
			if(board.IsTileFree(t))
			{
				if(existing[t.Type - 1] != null)
				{
					StartCoroutine(existing[t.Type - 1].PlayBlink());
					StartCoroutine(t.PlayBlink());
					return;
				}
				else
				{
					existing[t.Type - 1] = t;
				}
			}
		}
	}

	/// <summary>
	/// Makes the first two shuffled free tiles match while keeping type counts: if they are A and
	/// B, another A tile becomes B and the second tile becomes A.
	/// </summary>
	public void Reshuffle()
	{
		List<Tile> selectable = new List<Tile>();
		foreach(Tile t in board.tiles)
		{
			if(board.IsTileFree(t))
				selectable.Add(t);
		}
		if(selectable.Count <= 1)
		{
			return;
		}
		
		var count = selectable.Count;
		for (var i = 0; i < count; i++)
		{
			int j = Utils.RandomRange(0, count - 1);
			Tile temp = selectable[i];
			selectable[i] = selectable[j];
			selectable[j] = temp;
		}
		
		List<Tile> ts = new List<Tile>();
		foreach(Tile t in board.tiles)
		{
			if(t != selectable[0] && t.Type == selectable[0].Type)
				ts.Add(t);
		}
		
		int i1 = Utils.RandomRange(0, ts.Count - 1);
		board.UpdateTile(ts[i1], ts[i1].x, ts[i1].y, ts[i1].z, selectable[1].Type);
		
		board.UpdateTile(selectable[1], selectable[1].x, selectable[1].y, selectable[1].z, selectable[0].Type);
	}
	
	public void BlockInputs()
	{
		
	}

	public void UnBlockInputs()
	{
		
	}
}
