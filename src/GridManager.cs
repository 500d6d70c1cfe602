using UnityEngine;
using UnityEngine.Tilemaps;

public class GridManager : MonoBehaviour
{
	Grid grid;
	[Header("Remember to update GameManager selection bounds")]
    public int numRows = 10;
	public int numColumns = 18;
	[Tooltip("Extra space added to sides")]
	public Vector2 padding;

	Tilemap[] tilemaps;

    /// <summary>
    /// Sizes cells so numColumns by numRows exactly fill the camera view minus padding on each
    /// side. For example, an orthographic size of 5 at 16:9 gives a height of 10 and width of about
    /// 17.8.
    /// </summary>
    void Start()
    {
        grid = GetComponent<Grid>();
        tilemaps = GetComponentsInChildren<Tilemap>();

		float cameraWidthToHeightRatio = (float)Screen.width / Screen.height;
		float height = GameManager.instance.mainCamera.orthographicSize * 2;
        float width = height * cameraWidthToHeightRatio;

        grid.cellSize = new Vector3((width - padding.x * 2f) / numColumns, (height - padding.y * 2f) / numRows, 0f);

		// Set tile anchor for future instantiations
        foreach (Tilemap tilemap in tilemaps)
        {
	        // Half a cell, as a fraction of the cell, so tiles are drawn at each cell's centre.
	        tilemap.tileAnchor = new Vector3(0.5f, 0.5f, 0f);
        }
    }
}
