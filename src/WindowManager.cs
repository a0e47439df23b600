using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stack of the modal windows on screen; the last one shown is the active one.
/// </summary>
public class WindowManager
{
	private static WindowManager m_Instance;

	public static WindowManager Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new WindowManager();
			}

			return m_Instance;
		}
	}

	private List<GameObject> m_ModalWindows = new List<GameObject>();

	/// <summary>
	/// closable is false for the windows that the player must answer (results, new age).
	/// </summary>
	public void OnModalWindowShow(GameObject window, bool closable)
	{
		m_ModalWindows.Remove(window);
		m_ModalWindows.Add(window);
	}

	public void OnModalWindowHide(GameObject window)
	{
		m_ModalWindows.Remove(window);
	}

	public GameObject GetActiveModalWindow()
	{
		return m_ModalWindows.Count > 0 ? m_ModalWindows[m_ModalWindows.Count - 1] : null;
	}

	public void HideAllModalWindows()
	{
		foreach (GameObject window in m_ModalWindows)
		{
			window.SetActive(false);
		}

		m_ModalWindows.Clear();
	}
}
