/*
 * Switches a token between two looks: flat shows only the root SpriteRenderer, while complex hides
 * it and shows the children. A child named TokenBkg is left as it is.
 */
using UnityEngine;

public class GameFieldTokenHelper
{
	public enum VisualState
	{
		ST_FLAT		= 0x0,
		ST_COMPLEX	= 0x1
	}

	public static void setupTokenChilds(GameObject gameobject, VisualState state)
	{
		SpriteRenderer sr = gameobject.GetComponent<SpriteRenderer>();

		sr.enabled = (state == VisualState.ST_FLAT);
		
		for (int i = 0; i < gameobject.transform.childCount; ++i)
		{
			GameObject child = gameobject.transform.GetChild(i).gameObject;
			if(child.name.Equals("TokenBkg") == false)
			{
				child.SetActive(state == VisualState.ST_COMPLEX);
			}
		}
	}
}
