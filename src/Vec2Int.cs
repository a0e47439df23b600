/*
 * Serializable integer coordinate pair that adds component-wise, e.g. (1,2)+(3,4)=(4,6).
 */
using System;

[Serializable]
public struct Vec2Int
{
	public int x;
	public int y;

	public Vec2Int(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vec2Int operator +(Vec2Int a, Vec2Int b)
	{
		return new Vec2Int(a.x + b.x, a.y + b.y);
	}
}
