/*
 * Wraps Unity IAP in a lazily created shared instance that also serves as the store listener.
 * Initialize lets the event handler see a new configuration builder, then starts asynchronous
 * store initialization. OnInitialized then stores the controller and extensions that IsInitialized
 * checks. Purchases start in BuyProduct, and their outcomes come back through ProcessPurchase or
 * OnPurchaseFailed, which pass them to the event handler.
 */
using UnityEngine;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPManager : IStoreListener
{
	private static IAPManager m_Instance = null;
	private IStoreController m_StoreController = null;
	private IExtensionProvider m_StoreExtensionProvider = null;
	private IAPEventHandler m_EventHandler;

	private IAPManager()
	{
		m_EventHandler = new IAPEventHandler();
	}

	public static IAPManager Instance 
	{
		get
		{
			if( m_Instance == null )
			{
				m_Instance = new IAPManager();
			}
			return m_Instance;
		}
	}
		
	public void Initialize()
	{
		if( IsInitialized() )
		{
			return;
		}
			
		ConfigurationBuilder builder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance() );
		
		// The handler gets the builder before UnityPurchasing.Initialize runs, so anything it
		// configures becomes part of the store setup.
		m_EventHandler.OnInitialize( builder );

		UnityPurchasing.Initialize( this, builder );
	}
	
	public bool IsInitialized()
	{
		// Both fields are set only in OnInitialized, so this stays false until asynchronous
		// initialization has succeeded.
		return ( m_StoreController != null && m_StoreExtensionProvider != null );
	}
	
	/// <summary>
	/// True means only that a purchase was started; the outcome arrives later through
	/// ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	public bool BuyProduct( string productId )
	{
		bool bPendingPurchase = false;

		if( IsInitialized() )
		{
			Product product = m_StoreController.products.WithID(productId);
		
			if( product != null && product.availableToPurchase ) 
			{
				Debug.Log( string.Format("Purchasing product asychronously: '{0}'", product.definition.id ) );
				m_StoreController.InitiatePurchase(product);
				
				bPendingPurchase = true;
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}		

		return bPendingPurchase;
	}
	
	public ProductMetadata GetProductMetadata( string productId )
	{
		if( IsInitialized() )
		{
			Product product = m_StoreController.products.WithID(productId);
			return ( product != null ? product.metadata : null );
		}
		return null;
	}
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
	{
		Debug.Log( "OnInitialized: PASS" );
		
		this.m_StoreController = controller;
        this.m_StoreExtensionProvider = extensions;
    }
		
    public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		m_EventHandler.OnPurchaseProcessed( args.purchasedProduct );
		// Complete tells Unity IAP the purchase is finished as soon as the handler returns, so the
		// store does not deliver it again.
		return PurchaseProcessingResult.Complete;
    }		

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		m_EventHandler.OnPurchaseFailed( product, failureReason );
	}
	
	public void RestorePurchases()
	{
    }	
}
