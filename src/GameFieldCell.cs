using UnityEngine;

public class GameFieldCell
{
	public enum TokenState
	{
		TS_NORMAL
	}

	public Vec2Int m_IJ;
	public GameObject m_Token = null;
	public int m_TokenGroup = -1;
	public bool m_Hole = false;
	public TokenState m_TokenState = TokenState.TS_NORMAL;
	public int m_LastActivityTurnId = 0;

	public GameFieldCell(Vec2Int ij)
	{
		m_IJ = ij;
	}

	// empties the cell; its place on the board and the hole flag stay
	public void Reset()
	{
		m_Token = null;
		m_TokenGroup = -1;
		m_TokenState = TokenState.TS_NORMAL;
		m_LastActivityTurnId = 0;
	}
}
