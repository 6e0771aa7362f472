/*
 * Shows a single cross-promotion banner on the screen canvas on behalf of AdsManager.
 * ConfigureCrossPromotionBannerAds stores the banner location in a static field and gives
 * AdsManager three static delegates: check, show and destroy. ShowCrossPromotionBanner replaces
 * any existing banner with a new prefab instance. That instance's Start either plays the ad or
 * reports failure, and both outcomes invoke the caller's callback and destroy the banner. An
 * ads-availability event of false also destroys it.
 */
using Kanga;
using Kanga.Market;
using UnityEngine;
using Core.Analytics;
using System.Collections.Generic;
using Core.Events;
using Core.UI;
using Core.Ads;
using Core.Utils;

public class CrossPromotionBanner : BaseBehaviour
{
    public const string PREFAB_NAME = "Prefabs/Widgets/CrossPromotionBanner";

    private CrossPromotion m_crossPromotion;
    private static string s_bannerLocation;

    private System.Action m_playedCallback;
    private System.Action m_failCallback;

    /// <summary>
    /// The one live banner; after the instance destroys itself, Unity's overloaded null check makes
    /// this compare equal to null.
    /// </summary>
    private static GameObject s_banner;

    protected override void Awake()
    {
        base.Awake();
        AdEvents.AdsAvailability += HandleAdsAvailability;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AdEvents.AdsAvailability -= HandleAdsAvailability;
    }

    /// <summary>
    /// Called right after Instantiate, so the callbacks are in place before Start runs; both are
    /// invoked without a null check, so both must be supplied.
    /// </summary>
    public void Init(System.Action callback, System.Action failCallback)
    {
        m_playedCallback = callback;
        m_failCallback = failCallback;
    }

    protected override void Start()
    {
        base.Start();
        // Start the cross promotion
        if(MonoSingleton<CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(s_bannerLocation))
        {
            m_crossPromotion = GetComponent<CrossPromotion>();
            m_crossPromotion.Initialize(s_bannerLocation, null);
            m_crossPromotion.PlayAd(PlayedCallback, FailCallback);
        }
        else
        {
            FailCallback();
        }
    }

    private void HandleAdsAvailability(bool available)
    {
        // Ads turning off removes whichever banner is current through the static destroy path.
        if (!available)
        {
            BannerDestroy();
        }
    }

    private void PlayedCallback()
    {
        m_playedCallback();
        Destroy(gameObject);
    }

    private void FailCallback()
    {
        m_failCallback();
        Destroy(gameObject);
    }

    public void PressedButton()
    {
        m_crossPromotion.PressedAdd();

        //Analytics
        string adName = m_crossPromotion.GetCurrentAdAnalyticName();
        List<Dispatcher.Param> parameters = new List<Dispatcher.Param>();
        parameters.Add(new Dispatcher.Param("name", adName));
        Dispatcher.SendEvent("ellavio_banner_clicked", parameters.ToArray());
    }

    public static void ConfigureCrossPromotionBannerAds(string bannerLocation)
    {
        s_bannerLocation = bannerLocation;

        MonoSingleton<AdsManager>.Instance.SetCrossPromotionBannerDelegates(ShowCrossPromotionBanner, CanShowCrossPromotionBanner, BannerDestroy);
    }

    public static void BannerDestroy()
    {
        if (s_banner != null)
        {
            GameObject.Destroy(s_banner);
            s_banner = null;
        }
    }

    public static bool CanShowCrossPromotionBanner()
    {
        bool internetConnection = Application.internetReachability != NetworkReachability.NotReachable;
        if(!internetConnection || MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() || MonoSingleton<AdsManager>.Instance.DoesUserHaveFreeAdTime())
        {
            return false;
        }

        CrossPromotionLocation v_locationSettings = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_bannerLocation);
        // A refused show with known settings advances the ads-between counter, so each skipped
        // opportunity brings the next show closer; the offline and no-ads exits above do not
        // count.
        bool v_canShow = v_locationSettings != null && v_locationSettings.CanShow() && v_locationSettings.CanShow_AdsBetween();
        // If not increase counters
        if (!v_canShow && v_locationSettings != null)
        {
            v_locationSettings.IncreaseAdsBetweenCounter();
        }
        return v_canShow;
    }

    public static void ShowCrossPromotionBanner(System.Action callback, System.Action failCallback)
    {
        // Destroy the old one
        BannerDestroy();

        // Create banner
        GameObject v_prefab = Resources.Load(PREFAB_NAME) as GameObject;
        s_banner = GameObject.Instantiate(v_prefab, MonoSingleton<UI.ScreenManager>.Instance.GetCanvas().transform);
        s_banner.GetComponent<CrossPromotionBanner>().Init(callback, failCallback);
    }
}
