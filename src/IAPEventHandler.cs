/*
 * Connects Unity IAP to the game's rewards. OnInitialize registers each product in
 * ConfigurationProperties.IAP_ALL as consumable or not. OnPurchaseProcessed finds the bought
 * product by id in the same list, credits crystals or grants unlimited energy, and reports to
 * analytics. Both purchase callbacks close the work-in-progress window, and a failure also shows a
 * failure window.
 */
using System;

using UnityEngine;
using UnityEngine.Purchasing;

public class IAPEventHandler
{
	#region FRIEND_INTERFACE

	public void OnInitialize(ConfigurationBuilder builder)
	{
		foreach(IAPProduct product in ConfigurationProperties.IAP_ALL)
		{
			builder.AddProduct(product.GetProductId(), product.GetConsumable() ? ProductType.Consumable : ProductType.NonConsumable);
		}
	}

	public void OnPurchaseProcessed(Product processedProduct)
	{
		bool isIAPWrong = false;
		// Position of the product in IAP_ALL, passed to analytics; the third product gives 2.
		int packIndex = 0;
		foreach(IAPProduct product in ConfigurationProperties.IAP_ALL)
		{
			if(processedProduct.definition.id.Equals(product.GetProductId()))
			{
				Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", product.GetProductId()));
				
				// The consumable item has been successfully purchased, add the pack's crystals to the player's balance.
				if(product.GetProductType() == IAPProduct.ProductType.CURRENCY)
				{
					PlayerStats.Instance.Crystals += product.GetCurrencyAmount();
					AnalyticsHelper.Instance.CrystalsPackBought(packIndex);
					// Set only for a matched product of a handled type, so a matched product of
					// another type is also logged as unrecognized.
					isIAPWrong = true;
				}
				else if(product.GetProductType() == IAPProduct.ProductType.UNLIMITED_ENERGY)
				{
					// Energy is filled to its global limit as well as being flagged unlimited.
					PlayerStats.Instance.Energy = PlayerStats.Instance.EnergyGlobalLimit;
					PlayerStats.Instance.UnlimitedEnergy = 1;
					AnalyticsHelper.Instance.UnlimitedEnergyBought();
					isIAPWrong = true;
				}
				break;
			}
			++packIndex;
		}
		
		// Or ... an unknown product has been purchased by this user.
		if(!isIAPWrong)
		{
			Debug.Log(string.Format("OnPurchaseProcessed: FAIL. Unrecognized product: '{0}'", processedProduct.definition.id));
		}
		
		HideWIPWindow();
	}
	
	// Failure handler
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		HideWIPWindow();
		CommonUIController.Instance.ShowPurchaseFailureWindow(failureReason);
	}

	#endregion


	#region PRIVATE_INTERFACE

	private void HideWIPWindow()
	{
		CommonUIController.Instance.HideWIPWindow();
	}

	#endregion
}
