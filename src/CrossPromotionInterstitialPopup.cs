/*
 * Shows a full-screen cross-promotion interstitial for AdsManager and at game boot.
 * ConfigureCrossPromotionAds stores the interstitial and boot locations and registers four static
 * delegates with AdsManager. The chosen location travels through the static s_currentLocation:
 * CanShowCrossPromotionInterstitial sets it on success, the boot path sets it directly, and
 * ShowCrossPromotionInterstitial opens the popup and passes it to Init. Init mutes music and SFX
 * and prepares the CrossPromotion component. Start saves the banner-ads state, then either closes
 * at once or hides banners and plays the ad, and Close runs the callback and restores banners and
 * audio.
 */
using System.Collections.Generic;
using Kanga;
using Kanga.Market;
using UnityEngine;
using Core.Utils;
using Core.UI;
using Core.Analytics;
using Core.Ads;
using Core.Debugging;
using Core.Audio;

public class CrossPromotionInterstitialPopup : PopupBase
{
    CrossPromotion m_crossPromotion;
    private string m_analyticsLocation = string.Empty;

    #region Delegates management (LOW level functions)

    System.Action m_closedInterstitialCallback;

    #region Constants
    public const string PREFAB_NAME = "Prefabs/PopUps/CrossPromoInterstitial";
    #endregion

    #region Privates
    /// <summary>
    /// Static, so it lasts for the whole run: the boot interstitial is requested at most once per
    /// launch.
    /// </summary>
    private static bool s_bootCrossPromoInterstititalRequested = false;
    private static string s_interstitialLocation;
    private static string s_bootLocation;
    private static string s_currentLocation;
    /// <summary>
    /// Set by Init when the location may not show; Start reads it and closes the popup straight
    /// away.
    /// </summary>
    private bool m_settingsNotFoundError;
    private bool m_prevStateOfBannerAds;
    #endregion

    protected override void Start()
    {
        base.Start();
        // The banner state is saved before anything can close the popup, so Close can restore it.
        m_prevStateOfBannerAds = MonoSingleton<AdsManager>.Instance.AreBannerAdsEnabled();
        if (m_settingsNotFoundError || !m_crossPromotion.HasVideosToShow())
        {
            Close();
        }
        else
        {
            MonoSingleton<AdsManager>.Instance.EnableBannerAds(false);
            // Close is given as the second PlayAd callback, the same slot the banner fills with
            // its fail handler.
            m_crossPromotion.PlayAd(null, Close);
            SendEllavioInterstialEvent("ellavio_intersitial_displayed");
        }
    }
    
    /// <summary>
    /// Expected right after ShowPopup and before Start; audio is muted even when the location check
    /// fails, and Close turns it back on.
    /// </summary>
    public CrossPromotionInterstitialPopup Init(System.Action closedCallback, string location, string analitycsLocation)
    {
        m_closedInterstitialCallback = closedCallback;
        m_analyticsLocation = analitycsLocation;
        m_crossPromotion = GetComponent<CrossPromotion>();
        if (MonoSingleton<CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(location))
        {
            m_crossPromotion.Initialize(location, null);
        }
        else
        {
            Debugger.Error("Video settings for location " + location + " doesn't exist, please add them on GameAdmin", -1);
            m_settingsNotFoundError = true;
        }

        MonoSingleton<AudioManager>.Instance.SetMusicEnable(false);
        MonoSingleton<AudioManager>.Instance.SetSFXEnable(false);
        return this;
    }


    public void PressedAdd()
    {
        GetComponent<CrossPromotion>().PressedAdd();

        Close();

        SendEllavioInterstialEvent("ellavio_intersitial_clicked");
    }

    private void SendEllavioInterstialEvent(string eventName)
    {
        //Analytics
        string adName = m_crossPromotion.GetCurrentAdAnalyticName();
        List<Dispatcher.Param> parameters = new List<Dispatcher.Param>();
        parameters.Add(new Dispatcher.Param("name", adName));
        parameters.Add(new Dispatcher.Param("location", m_analyticsLocation));
        Dispatcher.SendEvent(eventName, parameters.ToArray());
    }

    /// <summary>
    /// Music and SFX are always turned on again, not restored to their earlier state. Banners are
    /// restored to the state that Start saved.
    /// </summary>
    protected override void Close()
    {
        if (m_closedInterstitialCallback != null)
        {
            m_closedInterstitialCallback();
        }

        MonoSingleton<AdsManager>.Instance.EnableBannerAds(m_prevStateOfBannerAds);

        MonoSingleton<AudioManager>.Instance.SetMusicEnable(true);
        MonoSingleton<AudioManager>.Instance.SetSFXEnable(true);

        base.Close();
    }

    #region close callbacks

    public void PressedX()
    {
        Close();

        SendEllavioInterstialEvent("ellavio_intersitial_closed");
    }

    #endregion

    #endregion

    #region High level management : Static functions to manage ellavio interstitial more easily

    public static void ConfigureCrossPromotionAds(string interstititalLocation, string bootLocation)
    {
        s_bootLocation = bootLocation;
        s_interstitialLocation = interstititalLocation;
        MonoSingleton<AdsManager>.Instance.SetCrossPromotionInterstialDelegates(ShowCrossPromotionInterstitial, CanShowCrossPromotionInterstitial,
            OtherInsterstitialShown, IsCrossPromotionCoolingDown);
    }

    public static void TryShowBootPromotionInterstitial()
    {
        // Check if we have internet connection
        EvrarioObjects.GameSettings v_gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();
        bool hasInternetConnection = Application.internetReachability != NetworkReachability.NotReachable;
        bool hasPurchesedNoAds = MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() || MonoSingleton<AdsManager>.Instance.DoesUserHaveFreeAdTime();
        bool noAdsGivesBootAds = v_gameSettings.crossPromotionSettings.noAdsGivesBootAds;

        // We only want to load once per boot so check if it has been loaded
        if (!s_bootCrossPromoInterstititalRequested && hasInternetConnection)
        {
            // Only boot if we aren't showing adds or we should boot for ads free
            if (!hasPurchesedNoAds || noAdsGivesBootAds)
            {
                // Check if can show
                CrossPromotionLocation v_bootLocationSettings = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_bootLocation);
                // The boot location checks only the boots-between rule, not CanShow or the
                // ads-between gap used for normal interstitials.
                bool v_canShow = v_bootLocationSettings != null && v_bootLocationSettings.CanShow_BootsBetween();
                s_bootCrossPromoInterstititalRequested = true;

                // Show if we can
                if (v_canShow)
                {
                    s_currentLocation = s_bootLocation;
                    // Boot shows have no finish callback and use "boot" as their analytics
                    // location; they also write the shared shown timestamp.
                    ShowCrossPromotionInterstitial(null, "boot");
                }
            }
        }
    }

    /// <summary>
    /// Called through AdsManager's delegate; each call advances the ads-between counter of the
    /// interstitial location, and does nothing when that location has no settings.
    /// </summary>
    public static void OtherInsterstitialShown()
    {
        CrossPromotionLocation v_locationSettings = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);
        if(v_locationSettings != null)
        {
            v_locationSettings.IncreaseAdsBetweenCounter();
        }
    }

    public static bool IsCrossPromotionCoolingDown()
    {
        CrossPromotionLocation v_locationSettings = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);
        // With no settings for the location there is no cooldown.
        long coolDown = v_locationSettings != null ? v_locationSettings.GetIntParam("coolDown") : 0;
        long lastShownTime = SaveDataManager.GetLong("interstitial_shown_timestamp", 0);
        // The coolDown parameter is divided by 1000 before the comparison: with 60000 the window
        // is 60, so a difference of 45 means still cooling down, and 60 or more means not. With no
        // saved timestamp, the difference is the whole current epoch time.
        long coolDownSeconds = coolDown / 1000;
        long difference = Core.Utils.Date.GetEpochTime() - lastShownTime;
        return difference < coolDownSeconds;
    }

    public static bool CanShowCrossPromotionInterstitial()
    {
        bool internetConnection = Application.internetReachability != NetworkReachability.NotReachable;
        // Unlike the banner check, this also requires the ads-enabled flag to be on, and a refusal
        // here does not advance the ads-between counter.
        if (!internetConnection || !MonoSingleton<AdsManager>.Instance.GetAdsEnabled() ||
            MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() || MonoSingleton<AdsManager>.Instance.DoesUserHaveFreeAdTime())
        {
            return false;
        }

        CrossPromotionLocation v_locationSettings = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);
        // If enough time has passed and we didn't force it show it
        bool v_canShow = v_locationSettings != null && v_locationSettings.CanShow() && v_locationSettings.CanShow_AdsBetween();

        if (v_canShow)
        {
            // Side effect: the location is stored for the following ShowCrossPromotionInterstitial
            // call, so this check has to come first.
            s_currentLocation = s_interstitialLocation;
        }
        
        return v_canShow;
    }

    public static void ShowCrossPromotionInterstitial(System.Action onFinish, string analitycsLocation)
    {
        CrossPromotionInterstitialPopup interstititalInstance = PopupBase.ShowPopup<CrossPromotionInterstitialPopup>(PREFAB_NAME);
        interstititalInstance.Init(onFinish, s_currentLocation, analitycsLocation);

        // The timestamp is written whenever the popup opens, even if it then closes at once for
        // missing settings, so that also starts the cooldown.
        SaveDataManager.SetLong("interstitial_shown_timestamp", Core.Utils.Date.GetEpochTime());
    }
    #endregion Helper functions
}
