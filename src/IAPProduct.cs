/*
 * Describes a store product by its kind, store id, an integer value and a consumable flag, all set
 * only in the constructor.
 */
using UnityEngine;

public class IAPProduct
{
	public enum ProductType
	{
		CURRENCY, UNLIMITED_ENERGY
	}

	ProductType m_ProductType;
	string m_ProductId;
	int m_Value;
	bool m_Consumable;

	public IAPProduct( ProductType type, string productId, int value, bool consumable )
	{
		m_ProductType = type;
		m_ProductId = productId;
		m_Value = value;
		m_Consumable = consumable;
	}
	public ProductType GetProductType()
	{
	   return m_ProductType;
	}
	public string GetProductId()
	{
	   return m_ProductId;
	}
	/// <summary>
	/// Returns the stored value for every product type.
	/// </summary>
	public int GetCurrencyAmount()
	{
	   return m_Value;
	}
	public bool GetConsumable()
	{
	   return m_Consumable;
	}
}
