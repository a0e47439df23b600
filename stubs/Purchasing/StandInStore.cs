// Stand-in for the app store behind Unity IAP. Nobody pays here: every purchase is declined,
// unless a test has approved the next one with ApproveNextPurchase().
namespace UnityEngine.Purchasing
{
    public class StandInStore : IStoreController, IExtensionProvider
    {
        private static bool s_NextPurchaseApproved = false;

        private readonly IStoreListener m_Listener;

        internal StandInStore(IStoreListener listener, ProductCollection products)
        {
            m_Listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        // For tests only: the next purchase is paid.
        public static void ApproveNextPurchase()
        {
            s_NextPurchaseApproved = true;
        }

        public static void Reset()
        {
            s_NextPurchaseApproved = false;
        }

        public void InitiatePurchase(Product product)
        {
            if (s_NextPurchaseApproved)
            {
                s_NextPurchaseApproved = false;
                m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}
