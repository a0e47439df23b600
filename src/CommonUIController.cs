using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

/// <summary>
/// Windows shared by the map and the game: not enough crystals (buys crystal packs), purchase in
/// progress and purchase failure.
/// </summary>
public class CommonUIController : MonoBehaviour
{
	private static CommonUIController m_Instance;

	public static CommonUIController Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType<CommonUIController>();
			}

			return m_Instance;
		}
	}

	public GameObject m_NotEnoughCrystalsWindow;
	public GameObject m_WIPWindow;

	[Header("Purchase Failure Window")]
	public GameObject m_PurchaseFailureWindow;
	public Text m_PurchaseFailureWindowReason;

	void Start()
	{
		IAPManager.Instance.Initialize();
	}

	public void ShowNotEnoughCrystalsWindow()
	{
		ShowModalWindow(m_NotEnoughCrystalsWindow);
	}

	public void HideNotEnoughCrystalsWindow()
	{
		HideModalWindow(m_NotEnoughCrystalsWindow);
	}

	/// <summary>
	/// The pack buttons of the not-enough-crystals window. The WIP window stays up until the store
	/// answers, or goes at once if the purchase could not start.
	/// </summary>
	public void BuyCrystalsPack(int packIndex)
	{
		ShowModalWindow(m_WIPWindow);

		if (!IAPManager.Instance.BuyProduct(ConfigurationProperties.IAP_ALL[packIndex].GetProductId()))
		{
			HideWIPWindow();
		}
	}

	public void HideWIPWindow()
	{
		HideModalWindow(m_WIPWindow);
	}

	public void ShowPurchaseFailureWindow(PurchaseFailureReason reason)
	{
		ShowModalWindow(m_PurchaseFailureWindow);
		m_PurchaseFailureWindowReason.text = reason.ToString();
	}

	public void HidePurchaseFailureWindow()
	{
		HideModalWindow(m_PurchaseFailureWindow);
	}

	private void ShowModalWindow(GameObject window)
	{
		window.SetActive(true);
		WindowManager.Instance.OnModalWindowShow(window, true);
	}

	private void HideModalWindow(GameObject window)
	{
		window.SetActive(false);
		WindowManager.Instance.OnModalWindowHide(window);
	}
}
