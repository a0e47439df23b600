/*
 * Sets up pools for popup and token effect prefabs at Start, passing each prefab to CreatePool
 * with its inspector-set size. Instance finds the scene's Pool on first use and caches it.
 */
using UnityEngine;

public class Pool : MonoBehaviour
{
    public int m_AddMoneyPopUpPoolSize = 10;
    public int m_AddCulturePopUpPoolSize = 10;
    public int m_AddSciencePopUpPoolSize = 10;
    public int m_TokenGiftPoolSize = 10;
    public int m_TokenFocusEffectPoolSize = 10;

    public GameObject m_AddMoneyPopUp;
    public GameObject m_AddCulturePopUp;
    public GameObject m_AddSciencePopUp;
    public GameObject m_TokenGift;
    public GameObject m_TokenFocusEffect;

    static Pool _instance;
    public static Pool Instance
    {
        get
        {
            if (_instance == null)
            {
                // While no Pool is found, null stays cached, so the search runs again on every
                // access.
                _instance = FindObjectOfType<Pool>();
            }
            return _instance;
        }
    }

    void Start()
    {
        m_AddMoneyPopUp.CreatePool(m_AddMoneyPopUpPoolSize);
        m_AddCulturePopUp.CreatePool(m_AddCulturePopUpPoolSize);
        m_AddSciencePopUp.CreatePool(m_AddSciencePopUpPoolSize);
        m_TokenGift.CreatePool(m_TokenGiftPoolSize);
        m_TokenFocusEffect.CreatePool(m_TokenFocusEffectPoolSize);
    }
}
