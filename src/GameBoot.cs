using Core.Ads;
using Core.Utils;
using Evrario;
using EvrarioObjects;
using UI;
using UnityEngine;

/// <summary>
/// Sets the game going from the first scene: the theme manager, cross promotion, the rating
/// session, the boot interstitial, the start screen and banner ads.
/// </summary>
public class GameBoot : BaseBehaviour
{
    private const string THEME_MANAGER_PATH = "Prefabs/Managers/InventoryItemThemeManager";
    private const string START_SCREEN_PATH = "Prefabs/Screens/StartScreen";

    protected override void Start()
    {
        base.Start();
        Instantiate(Resources.Load<GameObject>(THEME_MANAGER_PATH));

        GameSettings.CrossPromotionSettings crossPromotionSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().crossPromotionSettings;
        CrossPromotionInterstitialPopup.ConfigureCrossPromotionAds(crossPromotionSettings.interstitialLocation, crossPromotionSettings.bootLocation);
        CrossPromotionBanner.ConfigureCrossPromotionBannerAds(crossPromotionSettings.bannerLocation);

        // Touched so that it counts this session and hears the settings arrive.
        _ = MonoSingleton<RateAppManager>.Instance;

        CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();
        MonoSingleton<ScreenManager>.Instance.PushScreen(Resources.Load<UI.Screen>(START_SCREEN_PATH));
        MonoSingleton<AdsManager>.Instance.EnableBannerAds(true);
    }
}
