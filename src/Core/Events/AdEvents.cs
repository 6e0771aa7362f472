using System;

namespace Core.Events
{
    public static class AdEvents
    {
        /// <summary>
        /// Raised by AdsManager when ads become available (true) or unavailable (false).
        /// </summary>
        public static event Action<bool> AdsAvailability;

        public static void SendAdsAvailability(bool available)
        {
            AdsAvailability?.Invoke(available);
        }
    }
}
