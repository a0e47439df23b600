/*
 * Instantiates a prefab the given number of times, leaving every copy inactive.
 */
using UnityEngine;

public static class PoolExtensions
{
	public static void CreatePool(this GameObject prefab, int size)
	{
		for(int i = 0; i < size; ++i)
		{
			GameObject go = Object.Instantiate(prefab);
			go.SetActive(false);
		}
	}
}
