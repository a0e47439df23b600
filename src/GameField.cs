/*
 * Keeps a Width by Height grid of cells and converts between cell indices and world positions.
 * Cells are stored in one flat array, row by row.
 */
using UnityEngine;

public class GameField
{
	public static int Width = 5;
	public static int Height = 5;

	private GameFieldCell[] m_Cells = null;

	public GameField()
	{
		m_Cells = new GameFieldCell[Width * Height];
		for(int j = 0; j < Height; ++j)
		{
			for(int i = 0; i < Width; ++i)
			{
				// Index i + j * Width; for example, cell (3, 2) sits at 13.
				m_Cells[i + j * Width] = new GameFieldCell(new Vec2Int(i, j));
			}
		}
	}

	public GameFieldCell GetCellAt(Vec2Int ij)
	{
		return GetCellAt(ij.x, ij.y);
	}

	public GameFieldCell GetCellAt(int i, int j)
	{
		if(i < 0 || i >= Width || j < 0 || j >= Height)
		{
			// Out-of-range indices give null, which neighbour scans rely on at the board edges.
			return null;
		}
		return m_Cells[i + j * Width];
	}

	// cells are 1 unit apart, the board is centred at the origin and j grows downward
	public Vector3 GetCellPosition(Vec2Int ij)
	{
		return new Vector3(ij.x - (Width - 1) * 0.5f, (Height - 1) * 0.5f - ij.y, 0.0f);
	}

	public GameFieldCell GetCellByWorldPosition(Vector3 p)
	{
		// This inverts GetCellPosition: the point (0.4, -1.2) floors to cell (2, 3).
		int i = Mathf.FloorToInt(p.x + Width * 0.5f);
		int j = Mathf.FloorToInt(Height * 0.5f - p.y);
		return GetCellAt(i, j);
	}
}
