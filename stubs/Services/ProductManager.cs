// Stand-in for the billing service: there is no store here, so the player has bought nothing.
using Core.Utils;

namespace Kanga.Market
{
    public class ProductManager : MonoSingleton<ProductManager>
    {
        /// <summary>
        /// Only a test's own call sets it.
        /// </summary>
        internal bool m_hasPurchasedNoAds;

        public bool HasPurchasedNoAds()
        {
            return m_hasPurchasedNoAds;
        }
    }
}
