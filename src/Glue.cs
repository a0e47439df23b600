/*
 * Scene-wide holder of object references assigned in the inspector, reached through a static
 * Instance.
 */
using UnityEngine;

public class Glue : MonoBehaviour {
	public GameObject m_MainMenuStateObject;
	public GameObject m_MapStateObject;
	public GameObject m_GameStateObject;

	public GameObject m_UIPopUps;

	public GameObject m_ShopButtonDecor;
	public GameObject m_ShopButton;
	public GameObject m_MapBkgContainer;
	public GameObject m_TokenDestroyerAnimation;

	static private Glue _instance;
	static public Glue Instance
	{
		get 
		{
			// Searched for once and cached; the search runs again only after the cached object is
			// gone or destroyed.
			if (_instance == null) 
			{
				_instance = FindObjectOfType<Glue>();
			}
			return _instance;
		}
	}
}
