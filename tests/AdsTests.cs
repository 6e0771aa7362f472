using Core.Ads;
using Core.Audio;
using Core.Utils;
using Kanga;
using Kanga.Market;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    private static AdsManager Ads
    {
        get { return MonoSingleton<AdsManager>.Instance; }
    }

    private static CrossPromotionLocation Location(string name)
    {
        return MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(name);
    }

    [Fact]
    public void InterstitialShowsAfterASlotMutesAndHidesBannersUntilClosed()
    {
        Boot();
        Ads.ShowInterstitial(null, "level_end");
        Assert.True(Logged("Ad network: interstitial at level_end"));
        Assert.Null(Live<CrossPromotionInterstitialPopup>());

        Ads.ShowInterstitial(null, "level_end");
        Engine.Step();
        CrossPromotionInterstitialPopup popup = Live<CrossPromotionInterstitialPopup>();
        Assert.NotNull(popup);
        Assert.False(MonoSingleton<AudioManager>.Instance.SFXEnabled);
        Assert.False(Ads.AreBannerAdsEnabled());
        Assert.True(Logged("ellavio_intersitial_displayed name=block_puzzle_v1 location=level_end"));

        popup.PressedAdd();
        Engine.Step();
        Assert.True(Logged("OpenURL https://store.example.com/app/block-puzzle"));
        Assert.True(Logged("ellavio_intersitial_clicked"));
        Assert.Null(Live<CrossPromotionInterstitialPopup>());
        Assert.True(MonoSingleton<AudioManager>.Instance.SFXEnabled && MonoSingleton<AudioManager>.Instance.MusicEnabled);
        Assert.True(Ads.AreBannerAdsEnabled());
    }

    [Fact]
    public void TheCooldownHoldsTheInterstitialBack()
    {
        Boot();
        Location("interstitial").IncreaseAdsBetweenCounter();
        SaveDataManager.SetLong("interstitial_shown_timestamp", Date.GetEpochTime() - 30);
        Ads.ShowInterstitial(null, "level_end");
        Assert.True(Logged("Ad network: interstitial at level_end"));

        SaveDataManager.SetLong("interstitial_shown_timestamp", Date.GetEpochTime() - 61);
        Ads.ShowInterstitial(null, "level_end");
        Engine.Step();
        Live<CrossPromotionInterstitialPopup>().PressedX();
        Assert.True(Logged("ellavio_intersitial_closed"));
    }

    [Fact]
    public void BootInterstitialShowsOnceARunWhenBootsBetweenAllow()
    {
        Boot();
        Assert.Null(Live<CrossPromotionInterstitialPopup>());

        NewAppRun();
        Boot();
        Assert.NotNull(Live<CrossPromotionInterstitialPopup>());
        Assert.True(Logged("location=boot"));
        Live<CrossPromotionInterstitialPopup>().PressedX();
        Engine.Step();
        CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();
        Assert.Null(Live<CrossPromotionInterstitialPopup>());
    }

    [Fact]
    public void NoAdsHoldsTheBootInterstitialBackUnlessTheSettingsGiveIt()
    {
        Boot();
        NewAppRun();
        MonoSingleton<ProductManager>.Instance.m_hasPurchasedNoAds = true;
        Boot();
        Assert.Null(Live<CrossPromotionInterstitialPopup>());
        Assert.False(Logged("Ad network: banner shows"));

        NewAppRun();
        MonoSingleton<ProductManager>.Instance.m_hasPurchasedNoAds = true;
        Settings.crossPromotionSettings.noAdsGivesBootAds = true;
        Boot();
        Assert.NotNull(Live<CrossPromotionInterstitialPopup>());
    }

    [Fact]
    public void APopupForAMissingLocationLogsAndClosesKeepingBanners()
    {
        Boot();
        Assert.True(Ads.AreBannerAdsEnabled());
        CrossPromotionInterstitialPopup.ShowCrossPromotionInterstitial(null, "test");
        Engine.Step();
        Engine.Step();
        Assert.True(Logged("doesn't exist"));
        Assert.Null(Live<CrossPromotionInterstitialPopup>());
        Assert.True(Ads.AreBannerAdsEnabled());
        Assert.True(MonoSingleton<AudioManager>.Instance.SFXEnabled);
    }

    [Fact]
    public void BannerShowsWhenTheLocationAllowsAndGoesWithTheAds()
    {
        Boot();
        Assert.Null(Live<CrossPromotionBanner>());
        Assert.True(Logged("Ad network: banner shows"));

        Ads.EnableBannerAds(true);
        Engine.Step();
        CrossPromotionBanner banner = Live<CrossPromotionBanner>();
        Assert.NotNull(banner);
        banner.PressedButton();
        Assert.True(Logged("ellavio_banner_clicked name=word_hunt_banner"));

        Application.internetReachability = NetworkReachability.NotReachable;
        Engine.Step();
        Assert.True(banner == null);

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Ads.EnableBannerAds(true);
        Engine.Step();
        Assert.Null(Live<CrossPromotionBanner>());
        Ads.EnableBannerAds(true);
        Engine.Step();
        Assert.NotNull(Live<CrossPromotionBanner>());
        Wait(10.1f);
        Assert.Null(Live<CrossPromotionBanner>());
    }

    [Fact]
    public void MenuVideoPlaysOnlineAndHidesOfflineOnReenable()
    {
        Boot();
        GameObject menu = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Widgets/MenuVideo"), Live<Canvas>().transform);
        menu.GetComponent<CrossPromotionAmbient>().Init("menu", "main_menu");
        Engine.Step();
        Assert.True(menu.GetComponent<UnityEngine.Video.VideoPlayer>().isPlaying);
        menu.GetComponent<CrossPromotionAmbient>().PressedButton();
        Assert.True(Logged("ambient_video_clicked name=block_puzzle_menu location=main_menu"));

        Application.internetReachability = NetworkReachability.NotReachable;
        menu.SetActive(false);
        menu.SetActive(true);
        Assert.False(menu.activeSelf);
    }

    [Fact]
    public void LocationCountersFollowBootsSlotsAndShows()
    {
        Boot();
        Assert.Null(Location("nowhere"));
        CrossPromotionLocation boot = Location("boot");
        Assert.False(boot.CanShow_BootsBetween());
        NewAppRun();
        Assert.True(Location("boot").CanShow_BootsBetween());
        Location("boot").RegisterShow();
        Assert.False(Location("boot").CanShow_BootsBetween());

        CrossPromotionLocation banner = Location("banner");
        Assert.True(banner.CanShow() && banner.CanShow_TimeBefore() && banner.CanShow_AdsBetween());
        banner.RegisterShow();
        Assert.False(banner.CanShow_AdsBetween());
        banner.IncreaseAdsBetweenCounter();
        Assert.True(banner.CanShow_AdsBetween());
        Assert.Equal(60000, Location("interstitial").GetIntParam("coolDown"));
    }

    [Fact]
    public void RewardedVideosFailOfflineAndReportTheNetworksEnd()
    {
        Boot();
        AdsManager.VideoResult result = AdsManager.VideoResult.Skipped;
        Assert.True(Ads.CanShowUserRequestedAd("test"));
        Ads.ShowUserRequestedAd(r => result = r, "test");
        Assert.Equal(AdsManager.VideoResult.Finished, result);

        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.False(Ads.CanShowUserRequestedAd("test"));
        Ads.ShowUserRequestedAd(r => result = r, "test");
        Assert.Equal(AdsManager.VideoResult.FailedNoInternet, result);
    }
}
