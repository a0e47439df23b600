/*
 * Keeps one reserve token slot, shown as an icon on the shop button. StoreObject fills the slot
 * from the pool and mirrors its index to PlayerStats.WarehouseObjectId. UseObject empties it by
 * spawning the token on a free cell or, for index 999, by destroying a token. OnLevelStart and
 * OnLevelRestore rebuild the slot from the stored index. Update drags the icon with the pointer
 * and shows the shadow and effect only while the slot is empty. The UI children are found under
 * Glue on first use and cached.
 */
using UnityEngine;

public class GameFieldWarehouse : MonoBehaviour
{
	/// <summary>
	/// Index meaning the slot is empty, both here and in PlayerStats.WarehouseObjectId.
	/// </summary>
	public static int EMPTY_OBJECT = -999;

	private Match3 m_Match3 = null;

	private GameObject m_ReserveObject = null;
	private int m_ReserveObjectIdx = EMPTY_OBJECT;
	private Vector3 m_ReserveObjectIconInitialPosition = Vector3.zero;
	private GameObject m_ReserveObjectIcon = null;
	private GameObject m_ReserveObjectIconAnchor = null;
	private GameObject m_ReserveObjectPlus = null;
	private GameObject m_ReserveObjectText = null;
	private GameObject m_ReserveObjectShadow = null;
	private GameObject m_ReserveObjectFX = null;

	public GameFieldWarehouse(Match3 match3)
	{
		m_Match3 = match3;
	}

	public int GetReserveObjectIdx() { return m_ReserveObjectIdx; }

	public bool IsWarehouseEmpty()
	{
		return m_ReserveObject == null;
	}

	/// <summary>
	/// Refuses when the slot is full. The pool object stays hidden and only lends its sprite to the
	/// icon, while the shop button's plus, text, shadow and effect are hidden.
	/// </summary>
	public bool StoreObject(int idx)
	{
		if(IsWarehouseEmpty() == false)
		{
			return false;
		}

		m_ReserveObject = m_Match3.GameFieldPool.AcquireTokenGameObject(idx);
        m_ReserveObjectIdx = idx;
		m_ReserveObject.transform.position = getReserveObjectIconAnchor().transform.position;
		m_ReserveObject.SetActive(false);
		GameFieldTokenHelper.setupTokenChilds(m_ReserveObject, GameFieldTokenHelper.VisualState.ST_FLAT);

		getReserveObjectIcon().GetComponent<SpriteRenderer>().sprite = m_ReserveObject.GetComponent<SpriteRenderer>().sprite;
		getReserveObjectIcon().SetActive(true);
		getReserveObjectPlus().SetActive(false);
		getReserveObjectText().SetActive(false);
		getReserveObjectShadow().SetActive(false);
		getReserveObjectFX().SetActive(false);

		PlayerStats.Instance.WarehouseObjectId = m_ReserveObjectIdx;

		return true;
	}

	public bool UseObject(Vec2Int ij)
	{
		if(IsWarehouseEmpty() == true)
		{
			return false;
		}

		GameField gameField = m_Match3.GameField;
		GameFieldCell cell = gameField.GetCellAt(ij);

		// Index 999 acts on an occupied non-hole cell by destroying its token. Any other index
		// needs an empty non-hole cell and spawns there, which may raise the age. Every other
		// combination returns false and keeps the slot filled.
		if(m_ReserveObjectIdx == 999 && cell.m_Token != null && cell.m_Hole == false)
		{
			GameEventDispatcher.Instance.TokenDestroyerActivated(cell.m_IJ);
            m_Match3.GameFieldLogic.DestroyTokenAsync(ij.x, ij.y);
            Reset();
            PlayerStats.Instance.WarehouseObjectId = EMPTY_OBJECT;
			return true;
		}
		else if(m_ReserveObjectIdx != 999 && cell.m_Token == null && cell.m_Hole == false)
		{
			m_Match3.GameFieldSpawner.SpawnTokenAtCell(cell, m_ReserveObjectIdx);
            Reset();
            PlayerStats.Instance.WarehouseObjectId = EMPTY_OBJECT;
            m_Match3.GameFieldLogic.DeactivateCurrentState();
            return true;
		}

		return false;
	}

	public void Update()
	{
		GameFieldController gameFieldController = Match3.Instance.GameFieldController;
		// While dragging, the icon is offset from its anchor by the world-space distance from the
		// press point to the pointer.
		if(m_ReserveObject && gameFieldController.CurrentState == GameFieldController.State.ST_DRAG_N_DROP_RESERVE_OBJECT)
		{
			Vector3 pressPosition = Camera.main.ScreenToWorldPoint(gameFieldController.MousePressPosition);
			Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector3 diff = mousePosition - pressPosition;
			getReserveObjectIcon().transform.position = getReserveObjectIconAnchor().transform.position + diff;
		}

		// These two stay null until a getter first fetches them, so nothing is toggled before
		// that. Each frame they show only when the slot is empty and the GAMEPLAY_SEC tutorial is
		// active or finished, overriding what Reset set.
		if(m_ReserveObjectShadow != null && m_ReserveObjectFX != null)
		{
			bool isTutorialActiveOrFinished = TutorialSystem.Instance.IsTutorialActive((int)TutorialSystem.TutorialCategory.GAMEPLAY_SEC)
					|| TutorialSystem.Instance.IsTutorialFinished((int)TutorialSystem.TutorialCategory.GAMEPLAY_SEC);
			m_ReserveObjectShadow.SetActive(isTutorialActiveOrFinished && m_ReserveObjectIdx == EMPTY_OBJECT);
			m_ReserveObjectFX.SetActive(isTutorialActiveOrFinished && m_ReserveObjectIdx == EMPTY_OBJECT);
		}
	}

	/// <summary>
	/// Found under Glue's shop button decor on first use and cached; the other getters work the
	/// same way.
	/// </summary>
	private GameObject getReserveObjectIcon()
	{
		if(m_ReserveObjectIcon == null)
		{
			m_ReserveObjectIcon = Glue.Instance.m_ShopButtonDecor.transform.FindChild("Icon").gameObject;
		}
		return m_ReserveObjectIcon;
	}

	private GameObject getReserveObjectIconAnchor()
	{
		if(m_ReserveObjectIconAnchor == null)
		{
			m_ReserveObjectIconAnchor = Glue.Instance.m_ShopButtonDecor.transform.FindChild("IconAnchor").gameObject;
		}
		return m_ReserveObjectIconAnchor;
	}

	private GameObject getReserveObjectPlus()
	{
		if(m_ReserveObjectPlus == null)
		{
			m_ReserveObjectPlus = Glue.Instance.m_ShopButton.transform.FindChild("Plus").gameObject;
		}
		return m_ReserveObjectPlus;
	}

	private GameObject getReserveObjectText()
	{
		if(m_ReserveObjectText == null)
		{
			m_ReserveObjectText = Glue.Instance.m_ShopButton.transform.FindChild("Text").gameObject;
		}
		return m_ReserveObjectText;
	}

	private GameObject getReserveObjectShadow()
	{
		if(m_ReserveObjectShadow == null)
		{
			m_ReserveObjectShadow = Glue.Instance.m_ShopButtonDecor.transform.FindChild("Shadow").gameObject;
		}
		return m_ReserveObjectShadow;
	}

	private GameObject getReserveObjectFX()
	{
		if(m_ReserveObjectFX == null)
		{
			m_ReserveObjectFX = Glue.Instance.m_ShopButtonDecor.transform.FindChild("FX").gameObject;
		}
		return m_ReserveObjectFX;
	}

	public void ReserveObjectDragNDropBegin(Vector3 p)
	{
	}
	
	/// <summary>
	/// Drops onto the cell under p, if there is one. The icon snaps back to its anchor whether or
	/// not the object was used.
	/// </summary>
	public void ReserveObjectDragNDropEnd(Vector3 p)
	{
		if(IsWarehouseEmpty() == true)
		{
			return;
		}

		GameFieldCell cell = m_Match3.GameField.GetCellByWorldPosition(p);
		if(cell != null)
		{
			UseObject(cell.m_IJ);
		}

		getReserveObjectIcon().transform.position = getReserveObjectIconAnchor().transform.position;
	}

    public void OnLevelStart()
    {
        Reset();

        // Rebuilds the slot from the index kept in PlayerStats.
        if(PlayerStats.Instance.WarehouseObjectId != EMPTY_OBJECT)
        {
            StoreObject(PlayerStats.Instance.WarehouseObjectId);
        }
    }

    public void OnLevelRestore()
    {
        Reset();
        
        if(PlayerStats.Instance.WarehouseObjectId != EMPTY_OBJECT)
        {
            StoreObject(PlayerStats.Instance.WarehouseObjectId);
        }
    }

    /// <summary>
    /// Empties the slot and restores the shop button's default look. The hidden object is
    /// reactivated before it goes back to the pool.
    /// </summary>
    private void Reset()
    {
        m_ReserveObjectIdx = EMPTY_OBJECT;
        if(m_ReserveObject != null)
        {
            m_ReserveObject.SetActive(true);
            m_Match3.GameFieldPool.ReleaseTokenGameObject(m_ReserveObject);
            m_ReserveObject = null;
        }
        
        getReserveObjectIcon().GetComponent<SpriteRenderer>().sprite = null;
        getReserveObjectIcon().SetActive(false);
        getReserveObjectPlus().SetActive(true);
        getReserveObjectText().SetActive(true);
        getReserveObjectShadow().SetActive(true);
        getReserveObjectFX().SetActive(true);
    }
}
