using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Highlights the allowed cells and reports the chosen cell to GameManager on release.
/// </summary>
public class TilemapUi : MonoBehaviour
{
    public Tile hoverTile;
    public Tile highlightTile;

    public bool isSelecting;

    Tilemap tilemap;

    Vector3Int hoverTilePos;
    BoundsInt selectionBounds;
    bool isSelectable;
    Vector3Int prevHoverTilePos;

    #region Init

    void Start()
    {
        tilemap = GetComponent<Tilemap>();

        // An impossible cell value makes the first hover always count as a new tile.
        prevHoverTilePos = new Vector3Int(-1, -1, -1);
        isSelectable = false;
    }

    #endregion

    void Update()
    {
        if (GameManager.instance.isPaused)
        {
            return;
        }

        CheckHover();
        CheckSelect();
    }

    public void BeginSelection(BoundsInt bounds)
    {
        selectionBounds = bounds;
        isSelecting = true;
        StartCoroutine(HighlightBounds());
    }

    // Draw a hover tile over the tile if using selection input over it
    // Input happens off the tilemap
    void CheckHover()
    {
        if (!isSelecting)
        {
            return;
        }

        Vector2 touchPos;
        if (Input.touchCount > 0)
        {
            touchPos = Input.GetTouch(0).position;
        }
        else
        {
            touchPos = Input.mousePosition;
        }

        Vector3 touchWorldPos = GameManager.instance.mainCamera.ScreenToWorldPoint(touchPos);
        hoverTilePos = tilemap.WorldToCell(touchWorldPos);

        // The hover tile is only redrawn when the pointer moves to a new cell.
        if (prevHoverTilePos == hoverTilePos)
        {
            return;
        }

        // If mouse is still over same tile then leave it alone
        // Only update when first hover over a tile
        
        if (isSelectable)
        {
            // Can only select a single tile
            tilemap.SetTile(prevHoverTilePos, highlightTile);
        }

        if (selectionBounds.Contains(hoverTilePos) && !GameManager.instance.TileOccupied(touchWorldPos))
        {
            // Always will be a single selectable to hover over
            isSelectable = true;
            tilemap.SetTile(hoverTilePos, hoverTile);
        }
        else
        {
            // A cell that is out of bounds or occupied is cleared rather than highlighted, so
            // nothing there can be selected.
            tilemap.SetTile(hoverTilePos, null);
            isSelectable = false;
        }

        prevHoverTilePos = hoverTilePos;
    }

    // Select the tile the player's mouse or finger is over
    void CheckSelect()
    {
        if (!isSelecting || !isSelectable)
        {
            return;
        }

        bool stoppedInput;
        if (Input.touchCount > 0)
        {
            stoppedInput = Input.GetTouch(0).phase == TouchPhase.Ended;
        }
        else
        {
            stoppedInput = Input.GetMouseButtonUp(0);
        }

        if (stoppedInput)
        {
            isSelecting = false;
            isSelectable = false;
            prevHoverTilePos = new Vector3Int(-1, -1, -1);
            // Clearing happens before TileSelection, because that call may start a new selection
            // that redraws tiles.
            tilemap.ClearAllTiles();

            // CellToWorld gives the cell corner; callers snap it back to the cell, so the corner
            // is enough.
            GameManager.instance.TileSelection(tilemap.CellToWorld(hoverTilePos));
        }
    }

    // Draw the tilemap
	IEnumerator HighlightBounds()
	{
	    // BeginSelection may be called before this Start has fetched the tilemap, so drawing waits
	    // a frame until it exists.
	    while (tilemap == null)
	    {
	        yield return null;
	    }

		// The BoundsInt max is exclusive, and only layer z = 0 is drawn.
		for (int x = selectionBounds.min.x; x < selectionBounds.max.x; x++)
		{
		    for (int y = selectionBounds.min.y; y < selectionBounds.max.y; y++)
		    {
		        Vector3Int currentTilePos = new Vector3Int(x, y, 0);
		        if (!GameManager.instance.TileOccupied(tilemap.CellToWorld(currentTilePos)))
		        {
		        	tilemap.SetTile(currentTilePos, highlightTile);
		        }
		    }
		}
	}
}
