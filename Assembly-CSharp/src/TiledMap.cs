/*
 * Keeps a tile grid in two flat int arrays, indexed x * TileCountZ + z, and draws it as scene
 * gizmos. OnDrawGizmos calls DrawMap. DrawMap draws nothing while mTran is null, and only Awake
 * sets mTran. Otherwise it creates any missing array and draws several layers: the
 * MinPoint/MaxPoint box, each tile (custom values override base ones), the outline of the whole
 * array grid, an optional start/end rectangle and the AStarPath polyline. ResetMapSize resizes
 * both arrays together and keeps the cells that fit in both sizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TiledMap : MonoBehaviour
{
    /// <summary>
    /// Stored as plain ints in Tiles and CustomTiles; Empty is zero, so every cell of a newly
    /// allocated array starts out empty.
    /// </summary>
    public enum TileType
    {
        Empty = 0,
        Block = 1,
        Walkable = 2,
    }

    [NonSerialized] public bool EditorMode;
    public float Height;
    public Vector3 MinPoint = new Vector3(0, 0, 0);
    public Vector3 MaxPoint = new Vector3(50, 0, 50);
    public Color BoundColor = Color.blue;

    public Color LineColor = new Color(1, 1, 1, 0.1f);
    public Color BlockColor = Color.red;
    public Color CustomBlockColor = Color.yellow;
    public Color CustomWalkColor = Color.green;
    public float TileSize = 0.5f;
    public bool LineVisible = true;

    /// <summary>
    /// -Vector3.one marks a point as unset; DrawMap draws the start/end rectangle only when neither
    /// point equals it.
    /// </summary>
    [NonSerialized] public Vector3 StartPoint = -Vector3.one;
    [NonSerialized] public Vector3 EndPoint = -Vector3.one;

    /// <summary>
    /// DrawMap reads each Key as world x and each Value as world z, and draws every point at the
    /// map height.
    /// </summary>
    [NonSerialized] public KeyValuePair<double, double>[] AStarPath;
    /// <summary>
    /// Both arrays must hold TileCountX * TileCountZ cells in x-major order, because every read
    /// uses x * TileCountZ + z.
    /// </summary>
    public int[] Tiles;
    public int[] CustomTiles;
    public int TileCountX = 100;
    public int TileCountZ = 100;

    private Transform mTran;

    private void Awake()
    {
        mTran = transform;
    }

    private void OnDrawGizmos()
    {
        DrawMap();
    }

    private void DrawMap()
    {
        if (mTran == null)
        {
            return;
        }

        if (Tiles == null)
        {
            Tiles = new int[TileCountX * TileCountZ];
        }

        if (CustomTiles == null)
        {
            CustomTiles = new int[TileCountX * TileCountZ];
        }

        var minPos = MinPoint;
        var maxPos = MaxPoint;
        var center = (minPos + maxPos) / 2;
        var size = maxPos - minPos;
        size.y = 0;

        center.y = Height;
        Gizmos.color = LineColor;
        Gizmos.DrawWireCube(center, size);

        // The MinPoint/MaxPoint span can hold more tiles than the arrays do, and the loop skips
        // those extra tiles. For example, a span of 60 with TileSize 0.5 gives 120 columns, but
        // only x below TileCountX (default 100) reaches the arrays.
        var xCount = Mathf.FloorToInt(size.x / TileSize);
        var zCount = Mathf.FloorToInt(size.z / TileSize);
        var cubeSize = new Vector3(TileSize, 0, TileSize);
        for (var x = 0; x < xCount; x++)
        {
            for (var z = 0; z < zCount; z++)
            {
                // This is the centre of tile (x, z). With MinPoint.x 0 and TileSize 0.5, tile x 3
                // is centred at 0.25 + 1.5 = 1.75.
                var pos = new Vector3(minPos.x + (TileSize / 2) + (TileSize * x), center.y,
                    minPos.z + (TileSize / 2) + (TileSize * z));
                if (x >= TileCountX || z >= TileCountZ)
                {
                    continue;
                }

                var index = x * TileCountZ + z;
                // A non-empty custom value is drawn instead of the base tile. A tile empty in both
                // arrays is drawn only as a wire cell, and only if LineVisible is set.
                if (CustomTiles[index] == (int) TileType.Block)
                {
                    Gizmos.color = CustomBlockColor;
                    Gizmos.DrawCube(pos, cubeSize);
                }
                else if (CustomTiles[index] == (int) TileType.Walkable)
                {
                    Gizmos.color = CustomWalkColor;
                    Gizmos.DrawCube(pos, cubeSize);
                }
                else if (Tiles[index] == (int) TileType.Block)
                {
                    Gizmos.color = BlockColor;
                    Gizmos.DrawCube(pos, cubeSize);
                }
                else if (LineVisible)
                {
                    Gizmos.color = LineColor;
                    Gizmos.DrawWireCube(pos, cubeSize);
                }
            }
        }

        // Outlines the area the arrays actually cover, measured from MinPoint; this can differ
        // from the MinPoint/MaxPoint box drawn earlier.
        var maxP = new Vector3(minPos.x + TileSize * TileCountX, Height,
            minPos.z + TileSize * TileCountZ);
        Gizmos.color = BoundColor;
        var center2 = (minPos + maxP) / 2;
        center2.y = Height;
        Gizmos.DrawWireCube(center2,
            new Vector3(TileSize * TileCountX, 0, TileSize * TileCountZ));

        //默认的起始点
        if (StartPoint != -Vector3.one && EndPoint != -Vector3.one)
        {
            Gizmos.color = Color.yellow;
            // StartPoint and EndPoint are read as tile indices, cut to int. The rectangle covers
            // both end tiles, so start x 2 and end x 5 give a width of 4 tiles.
            var start = new Vector3(minPos.x + (TileSize / 2) + ((int) StartPoint.x * TileSize), Height,
                                    minPos.z + (TileSize / 2) + ((int) StartPoint.z * TileSize));
            var end = new Vector3(minPos.x + (TileSize / 2) + ((int) EndPoint.x * TileSize), Height,
                                  minPos.z + (TileSize / 2) + ((int) EndPoint.z * TileSize));
            var defaultCenter = (start + end) / 2;
            defaultCenter.y = Height;
            Gizmos.DrawWireCube(defaultCenter,
                new Vector3(TileSize * ((int) Mathf.Abs(EndPoint.x - StartPoint.x) + 1), 0,
                            TileSize * ((int) Mathf.Abs(EndPoint.z - StartPoint.z) + 1)));
        }

        if (AStarPath != null)
        {
            Gizmos.color = Color.blue;
            var p = Vector3.zero;
            // Starting p at the first point makes the first line zero-length, so the polyline
            // begins at the first cube.
            if (AStarPath.Length > 0)
            {
                p = new Vector3((float) AStarPath[0].Key, center.y, (float) AStarPath[0].Value);
            }

            for (var i = 0; i < AStarPath.Length; i++)
            {
                var start = new Vector3((float) AStarPath[i].Key, center.y, (float) AStarPath[i].Value);
                Gizmos.DrawCube(start, cubeSize);
                Gizmos.DrawLine(p, start);
                p = start;
            }
        }

        // A red cross shows when MinPoint lies beyond MaxPoint on x or z.
        if (minPos.x > maxPos.x || minPos.z > maxPos.z)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(minPos, maxPos);
            Gizmos.DrawLine(new Vector3(minPos.x, 0, maxPos.z),
                new Vector3(maxPos.x, 0, minPos.z));
        }
    }

    /// <summary>
    /// Old cells are read using the old TileCountZ, so the counts are updated only after copying.
    /// Cells beyond the old size are set to zero (Empty).
    /// </summary>
    public void ResetMapSize(int xCount, int zCount)
    {
        var tiles = new int[xCount * zCount];
        var customTiles = new int[xCount * zCount];
        for (var i = 0; i < xCount; i++)
        {
            for (var j = 0; j < zCount; j++)
            {
                if (i < TileCountX && j < TileCountZ)
                {
                    tiles[i * zCount + j] = Tiles[i * TileCountZ + j];
                    customTiles[i * zCount + j] = CustomTiles[i * TileCountZ + j];
                }
                else
                {
                    tiles[i * zCount + j] = 0;
                    customTiles[i * zCount + j] = 0;
                }
            }
        }

        Tiles = tiles;
        CustomTiles = customTiles;
        TileCountX = xCount;
        TileCountZ = zCount;
    }
}
