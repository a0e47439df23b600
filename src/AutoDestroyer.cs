/*
 * Destroys its own GameObject m_LifeTime seconds after Start, five by default.
 */
using UnityEngine;
using System.Collections;

public class AutoDestroyer : MonoBehaviour {

	public float m_LifeTime = 5f;

	// Use this for initialization
	private void Start () {
		StartCoroutine(DestroyInNSeconds(m_LifeTime));
	}

	private IEnumerator DestroyInNSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		Destroy(gameObject);
	}
}
