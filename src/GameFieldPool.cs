/*
 * Recycles token GameObjects. Free objects are listed by name, and a token's name holds its group,
 * so each released token returns to its own group's list. Acquire takes the most recently freed
 * object, or builds a new one with a sprite, a disabled Animator and two children. It then resets
 * scale, background, color and sorting order.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameFieldPool
{
	private Match3 m_Match3 = null;
	// free tokens by name: a token's name tells its group, e.g. "Token 3"
	private Dictionary<string, List<GameObject>> m_FreeTokens = new Dictionary<string, List<GameObject>>();

	public GameFieldPool(Match3 match3)
	{
		m_Match3 = match3;
	}

	public GameObject AcquireTokenGameObject(int group)
	{
		List<GameObject> freeTokens = GetFreeTokens(GetTokenName(group));
		GameObject go = null;
		if(freeTokens.Count > 0)
		{
			// Taking the last entry avoids shifting the list.
			go = freeTokens[freeTokens.Count - 1];
			freeTokens.RemoveAt(freeTokens.Count - 1);
		}
		else
		{
			go = CreateTokenGameObject(group);
		}

		go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		go.transform.FindChild("TokenBkg").gameObject.SetActive(true);
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		sr.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		sr.sortingOrder = 0;
		go.SetActive(true);
		return go;
	}

	public void ReleaseTokenGameObject(GameObject go)
	{
		go.SetActive(false);
		// The name is the key, so renaming a token would put it in another group's list.
		GetFreeTokens(go.name).Add(go);
	}

	private List<GameObject> GetFreeTokens(string name)
	{
		if(m_FreeTokens.ContainsKey(name) == false)
		{
			// Lists are created on first use, so an unseen name gets an empty list rather than a
			// missing key.
			m_FreeTokens[name] = new List<GameObject>();
		}
		return m_FreeTokens[name];
	}

	private string GetTokenName(int group)
	{
		return string.Format("Token {0}", group);
	}

	private GameObject CreateTokenGameObject(int group)
	{
		GameObject go = new GameObject(GetTokenName(group));
		go.transform.parent = m_Match3.transform;
		// The sprite is chosen by the text token_ followed by the group number.
		go.AddComponent<SpriteRenderer>().sprite = new Sprite(string.Format("token_{0}", group));
		// the idle animation plays only when GameFieldTokenAnimator enables it
		go.AddComponent<Animator>().enabled = false;

		// AcquireTokenGameObject finds this child by the name TokenBkg.
		GameObject tokenBkg = new GameObject("TokenBkg");
		tokenBkg.transform.parent = go.transform;
		GameObject character = new GameObject("Character");
		character.transform.parent = go.transform;

		return go;
	}
}
