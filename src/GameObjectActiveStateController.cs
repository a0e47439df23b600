/*
 * Lets other code or callbacks switch its own GameObject on, off, or to the opposite of its active
 * flag.
 */
using UnityEngine;

public class GameObjectActiveStateController : MonoBehaviour
{
	public void Enable()
	{
		gameObject.SetActive(true);
	}

	public void Disable()
	{
		gameObject.SetActive(false);
	}

	public void Toggle()
	{
		gameObject.SetActive(!gameObject.activeSelf);
	}
}
