// Stand-in for the ad network service: no ads are served here. A rewarded video is ready while the
// device is online and ends watched unless a test's own call asks for another end; banners and
// interstitials only print that they show.
using System;
using UnityEngine;

namespace Core.Ads
{
    internal static class AdNetwork
    {
        /// <summary>
        /// How the next rewarded video ends; only a test's own call sets it.
        /// </summary>
        internal static AdsManager.VideoResult s_nextVideoResult = AdsManager.VideoResult.Finished;
        private static bool s_bannerShown;

        internal static bool IsRewardedVideoReady()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        internal static void ShowRewardedVideo(string location, Action<AdsManager.VideoResult> callback)
        {
            AdsManager.VideoResult result = s_nextVideoResult;
            s_nextVideoResult = AdsManager.VideoResult.Finished;
            Debug.Log("Ad network: rewarded video at " + location + " " + result);
            callback(result);
        }

        internal static void ShowBanner()
        {
            s_bannerShown = true;
            Debug.Log("Ad network: banner shows");
        }

        internal static void HideBanner()
        {
            if (s_bannerShown)
            {
                s_bannerShown = false;
                Debug.Log("Ad network: banner hidden");
            }
        }

        internal static void ShowInterstitial(string location)
        {
            Debug.Log("Ad network: interstitial at " + location);
        }
    }
}
