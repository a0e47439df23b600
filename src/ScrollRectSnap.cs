using UnityEngine;

/// <summary>
/// Pages of a horizontal scroll view (the how-to-play manual): the view snaps to whole pages.
/// </summary>
public class ScrollRectSnap : MonoBehaviour
{
	public int Screens = 1;

	/// <summary>
	/// Zero-based page index.
	/// </summary>
	public int CurrentPage()
	{
		return m_CurrentPage;
	}

	/// <summary>
	/// Shows the zero-based page at once.
	/// </summary>
	public void OpenAtPage(int page)
	{
		m_CurrentPage = page;
	}

	/// <summary>
	/// Scrolls to the page; the page here is one-based (1..Screens), as
	/// MapUIController's prev/next buttons pass it.
	/// </summary>
	public void OpenAtPageWithLerp(int page)
	{
		m_CurrentPage = page - 1;
	}

	private int m_CurrentPage = 0;
}
