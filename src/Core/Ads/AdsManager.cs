/*
 * Tracks whether ads can be served and routes each ad request either to the network or to cross
 * promotion delegates that another component registers. Every frame, Update compares the current
 * availability with the last one it reported, raises AdEvents on a change and hides the network
 * banner when ads stop. Banners and interstitials first ask the cross promotion delegates, which
 * stay null until their setter runs, and fall back to AdNetwork. Rewarded videos always go to
 * AdNetwork. Free ad time and bought no-ads suppress banners and interstitials but not rewarded
 * videos.
 */
using System;
using Core.Events;
using Core.Utils;
using Kanga.Market;
using UnityEngine;

namespace Core.Ads
{
    /// <summary>
    /// Rewarded videos, banners and interstitials: the ad network's, or the cross promotion's
    /// through the delegates that it registers. Raises AdEvents.AdsAvailability on a change.
    /// </summary>
    public class AdsManager : MonoSingleton<AdsManager>
    {
        public enum VideoResult
        {
            Finished,
            Skipped,
            Failed,
            FailedNoInternet
        }

        /// <summary>
        /// The key holds an end time in epoch seconds; free ad time lasts while the current time is
        /// before it.
        /// </summary>
        private const string SAVE_FREE_AD_TIME_END = "free_ad_time_end";

        private Action<Action, string> m_showCrossPromotionInterstitial;
        /// <summary>
        /// The cooling-down delegate is called without a null check, so it is only reached after
        /// this one is non-null and true; the setter assigns all four together.
        /// </summary>
        private Func<bool> m_canShowCrossPromotionInterstitial;
        private Action m_otherInterstitialShown;
        private Func<bool> m_isCrossPromotionCoolingDown;

        private Action<Action, Action> m_showCrossPromotionBanner;
        private Func<bool> m_canShowCrossPromotionBanner;
        private Action m_destroyCrossPromotionBanner;

        private bool m_bannerAdsEnabled;
        /// <summary>
        /// Seeded in Init, so the first Update raises no event unless availability really changed.
        /// </summary>
        private bool m_adsAvailable;

        #region Unity Calls
        protected override void Init()
        {
            m_adsAvailable = GetAdsEnabled();
        }

        protected override void Update()
        {
            base.Update();
            bool available = GetAdsEnabled();
            if (available != m_adsAvailable)
            {
                m_adsAvailable = available;
                AdEvents.SendAdsAvailability(available);
                // Only the network banner is hidden here; a cross promotion banner is left to its
                // own delegates.
                if (!available)
                {
                    AdNetwork.HideBanner();
                }
            }
        }
        #endregion

        /// <summary>
        /// Ads can be served: the device is online and the player has not bought no-ads.
        /// </summary>
        public bool GetAdsEnabled()
        {
            return Application.internetReachability != NetworkReachability.NotReachable
                && !MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds();
        }

        public bool DoesUserHaveFreeAdTime()
        {
            // A missing key reads as 0, so there is no free time; an end of 1000 with the current
            // time at 900 gives true.
            return SaveDataManager.GetLong(SAVE_FREE_AD_TIME_END, 0) > Date.GetEpochTime();
        }

        #region Rewarded videos
        public bool CanShowUserRequestedAd(string location)
        {
            return Application.internetReachability != NetworkReachability.NotReachable && AdNetwork.IsRewardedVideoReady();
        }

        public void ShowUserRequestedAd(Action<VideoResult> callback, string location)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // The callback runs at once on both failures; only a real show hands it to the
                // network.
                callback(VideoResult.FailedNoInternet);
            }
            else if (!AdNetwork.IsRewardedVideoReady())
            {
                callback(VideoResult.Failed);
            }
            else
            {
                AdNetwork.ShowRewardedVideo(location, callback);
            }
        }
        #endregion

        #region Banners
        public void SetCrossPromotionBannerDelegates(Action<Action, Action> show, Func<bool> canShow, Action destroy)
        {
            m_showCrossPromotionBanner = show;
            m_canShowCrossPromotionBanner = canShow;
            m_destroyCrossPromotionBanner = destroy;
        }

        public bool AreBannerAdsEnabled()
        {
            return m_bannerAdsEnabled;
        }

        /// <summary>
        /// Enabling shows the cross promotion banner when it can show, else the network's banner;
        /// disabling removes the banner.
        /// </summary>
        public void EnableBannerAds(bool enable)
        {
            // The flag is stored even when nothing is shown, so CrossPromotionBannerEnded can
            // later tell whether a replacement banner is still wanted.
            m_bannerAdsEnabled = enable;
            // Every call starts from no banner, so enabling again replaces the banner instead of
            // adding one.
            HideBanners();
            if (enable && GetAdsEnabled() && !DoesUserHaveFreeAdTime())
            {
                ShowBanner();
            }
        }

        private void ShowBanner()
        {
            if (m_canShowCrossPromotionBanner != null && m_canShowCrossPromotionBanner())
            {
                // Ending and failing share one handler, which falls back to the network banner.
                m_showCrossPromotionBanner(CrossPromotionBannerEnded, CrossPromotionBannerEnded);
            }
            else
            {
                AdNetwork.ShowBanner();
            }
        }

        /// <summary>
        /// The network's banner takes the place of a cross promotion banner that ended or failed.
        /// </summary>
        private void CrossPromotionBannerEnded()
        {
            // Checked again because banners may have been disabled, or the device gone offline,
            // while the cross promotion banner was up.
            if (m_bannerAdsEnabled && GetAdsEnabled())
            {
                AdNetwork.ShowBanner();
            }
        }

        private void HideBanners()
        {
            if (m_destroyCrossPromotionBanner != null)
            {
                m_destroyCrossPromotionBanner();
            }
            AdNetwork.HideBanner();
        }
        #endregion

        #region Interstitials
        public void SetCrossPromotionInterstialDelegates(Action<Action, string> show, Func<bool> canShow, Action otherShown, Func<bool> isCoolingDown)
        {
            m_showCrossPromotionInterstitial = show;
            m_canShowCrossPromotionInterstitial = canShow;
            m_otherInterstitialShown = otherShown;
            m_isCrossPromotionCoolingDown = isCoolingDown;
        }

        /// <summary>
        /// The cross promotion interstitial when it can show and is not cooling down, else the
        /// network's, which counts as a slot for the cross promotion.
        /// </summary>
        public void ShowInterstitial(Action onFinish, string location)
        {
            if (!GetAdsEnabled() || DoesUserHaveFreeAdTime())
            {
                // The caller's flow still continues when no interstitial is shown.
                onFinish?.Invoke();
                return;
            }
            if (m_canShowCrossPromotionInterstitial != null && m_canShowCrossPromotionInterstitial() && !m_isCrossPromotionCoolingDown())
            {
                // The cross promotion receives onFinish and owns calling it.
                m_showCrossPromotionInterstitial(onFinish, location);
                return;
            }
            AdNetwork.ShowInterstitial(location);
            // Tells the cross promotion that another interstitial used this slot; onFinish then
            // runs as soon as ShowInterstitial returns.
            m_otherInterstitialShown?.Invoke();
            onFinish?.Invoke();
        }
        #endregion
    }
}
