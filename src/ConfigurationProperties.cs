/// <summary>
/// Lists the store products by index: three currency packs and one unlimited-energy product.
/// CommonUIController.BuyCrystalsPack looks a product up here by its pack index.
/// </summary>
public class ConfigurationProperties
{
	public static IAPProduct[] IAP_ALL = new IAPProduct[]
	{
		new IAPProduct(IAPProduct.ProductType.CURRENCY, "crystals_pack_1", 50, true),
		new IAPProduct(IAPProduct.ProductType.CURRENCY, "crystals_pack_2", 150, true),
		new IAPProduct(IAPProduct.ProductType.CURRENCY, "crystals_pack_3", 400, true),
		new IAPProduct(IAPProduct.ProductType.UNLIMITED_ENERGY, "unlimited_energy", 0, false)
	};
}
