/*
 * Covers the rate-app flow: session counting kept in a settings file, trigger groups that open the
 * popup on the screen they belong to, the conditions that block the popup, and what each star
 * rating and button press leads to. Saved settings are read straight from the JSON file so the
 * tests see what a restart would load. Each restart goes through NewAppRun and Boot, which keeps
 * only the data folder.
 */
using System.Collections;
using System.IO;
using Core.UI;
using Core.Utils;
using Kanga.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RatingTests : GameTest
{
    private static MenuObserver Observer
    {
        get { return MonoSingleton<MenuObserver>.Instance; }
    }

    private static Hashtable Saved()
    {
        // Decodes the settings file into a Hashtable; counts compare as ints and flags as bools.
        return (Hashtable) JSON.JsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, "rate_app_settings.txt")));
    }

    /// <summary>
    /// Meets both start-screen groups at once: three sessions since the update and three beaten
    /// high scores.
    /// </summary>
    private static void MeetStartScreenGroups()
    {
        Observer.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_UPDATE, 3);
        Observer.FireTrigger(MenuObserver.Triggers.TIMES_HIGHSCORE_BEATEN, 3);
    }

    private RateUsPopUp ShowPopup()
    {
        Boot();
        // Opens the popup directly, skipping the triggers, and steps a frame so its contents are
        // set up.
        RateUsPopUp popup = PopupBase.ShowPopup<RateUsPopUp>(RateUsPopUp.PREFAB_NAME);
        Engine.Step();
        return popup;
    }

    [Fact]
    public void SessionsAreCountedAndKeptAndANewVersionStartsThemOver()
    {
        Boot();
        // The first boot stores 1001 and the next boot raises it to 1002.
        Assert.Equal(1001, Saved()["SESSIONS_SINCE_RATING_NOT_NOW"]);
        NewAppRun();
        Boot();
        Assert.Equal(1002, Saved()["SESSIONS_SINCE_RATING_NOT_NOW"]);

        // Not Now sets the count to 0, so the next boot counts it up to 1.
        PopupBase.ShowPopup<RateUsPopUp>(RateUsPopUp.PREFAB_NAME).OnNotNowPressed();
        NewAppRun();
        Boot();
        Assert.Equal(1, Saved()["SESSIONS_SINCE_RATING_NOT_NOW"]);

        // A new app version restarts the count at 1001.
        Application.version = "1.1.0";
        NewAppRun();
        Boot();
        Assert.Equal(1001, Saved()["SESSIONS_SINCE_RATING_NOT_NOW"]);
    }

    [Fact]
    public void ThePopupShowsOnceEveryGroupIsMetOnItsScreen()
    {
        Boot();
        // Two sessions fall short of the three the group needs, so the popup stays away even
        // though high scores are met.
        Observer.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_UPDATE, 2);
        Observer.FireTrigger(MenuObserver.Triggers.TIMES_HIGHSCORE_BEATEN, 3);
        Assert.Null(Live<RateUsPopUp>());

        // Raising sessions to three meets every group, and the popup opens within the trigger call
        // itself.
        Observer.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_UPDATE, 3);
        Assert.NotNull(Live<RateUsPopUp>());
        Engine.Step();
        Assert.Equal("Enjoying Pocket Meta?", Engine.FindByName("Title").GetComponent<Text>().text);
    }

    [Fact]
    public void ChallengesCountOnTheirOwnScreen()
    {
        Boot();
        Observer.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_UPDATE, 3);
        // Challenge triggers only count when the challenges screen is current; switching to it
        // re-checks the groups and opens the popup.
        Observer.FireTrigger(MenuObserver.Triggers.COMPLETED_CHALLENGE, 5);
        Assert.Null(Live<RateUsPopUp>());
        Observer.SetCurrentScreen(ScreenID.CHALLENGES_SCREEN);
        Assert.NotNull(Live<RateUsPopUp>());
    }

    [Fact]
    public void ThePopupIsNotShownOverAnotherPopupNorAfterAReview()
    {
        Boot();
        // An open popup blocks the rating popup even with every group met.
        PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        MeetStartScreenGroups();
        Assert.Null(Live<RateUsPopUp>());

        // Once reviewed, the flag is saved and blocks the popup after a restart.
        MonoSingleton<RateAppManager>.Instance.SetAppReviewed();
        NewAppRun();
        Boot();
        MeetStartScreenGroups();
        Assert.Null(Live<RateUsPopUp>());
    }

    [Fact]
    public void AHighRatingRatesOnTheStoreAndMarksReviewed()
    {
        // The platform is set before the popup opens so the store choice is Android.
        Application.platform = RuntimePlatform.Android;
        RateUsPopUp popup = ShowPopup();
        // The confirm button stays hidden until a star is pressed.
        Assert.False(Engine.FindByName("Button").activeSelf);
        popup.OnStarPressed(4);
        popup.OnStarPressed(2);
        Assert.True(Engine.FindByName("Button").activeSelf);
        Assert.Equal("Rate us", Engine.FindByName("ButtonText").GetComponent<Text>().text);
        // The star animations settle within half a second; Star5 stays empty after these presses.
        Wait(0.5f);
        Assert.Equal("FilledIn", Engine.FindByName("Star4").GetComponent<Animator>().currentState);
        Assert.Equal("Empty", Engine.FindByName("Star5").GetComponent<Animator>().currentState);

        // Confirming a high rating opens the store page and saves APP_REVIEWED as true.
        popup.OnConfirmPressed();
        Assert.True(Logged("OpenURL https://play.example.com/store/apps/details?id=com.example.pocketmeta"));
        Assert.Equal(true, Saved()["APP_REVIEWED"]);
    }

    [Fact]
    public void EachPlatformGetsItsStorePage()
    {
        Boot();
        // The store page is picked from the platform at the time of the call, so the two calls log
        // two different pages.
        Application.platform = RuntimePlatform.IPhonePlayer;
        MonoSingleton<RateAppManager>.Instance.GoToRateUsPage();
        Application.platform = RuntimePlatform.LinuxPlayer;
        MonoSingleton<RateAppManager>.Instance.GoToRateUsPage();
        Assert.True(Logged("OpenURL https://apps.example.com/app/id1000000001"));
        Assert.True(Logged("OpenURL https://store.example.com/app/pocket-meta"));
    }

    [Fact]
    public void ARatingAtTheThresholdGetsFeedbackByMail()
    {
        RateUsPopUp popup = ShowPopup();
        // Three stars hide the confirm button at first; after 1.6 seconds it reads as a feedback
        // button.
        popup.OnStarPressed(3);
        Assert.False(Engine.FindByName("Button").activeSelf);
        Wait(1.6f);
        Assert.Equal("Send feedback", Engine.FindByName("ButtonText").GetComponent<Text>().text);

        popup.OnConfirmPressed();
        string playerID = MonoSingleton<Kanga.PlayerHandler>.Instance.GetPlayerID();
        // The mail link carries the player ID, URL-escaped, in its body.
        Assert.True(Logged("OpenURL mailto:support@example.com?subject=Pocket%20Meta%20feedback&body=Player%20ID%3A%20" + playerID + "%0ATell%20us"));
        Assert.Equal(false, Saved()["APP_REVIEWED"]);
    }

    [Fact]
    public void NotNowPostponesUnlessTheRatingWasLow()
    {
        // Not Now with no stars sets the count to 0 and saves a positive rating, but not a review.
        ShowPopup().OnNotNowPressed();
        Assert.Equal(0, Saved()["SESSIONS_SINCE_RATING_NOT_NOW"]);
        Assert.Equal(true, Saved()["APP_RATED_POSITIVE"]);
        Assert.Equal(false, Saved()["APP_REVIEWED"]);

        RateUsPopUp popup = PopupBase.ShowPopup<RateUsPopUp>(RateUsPopUp.PREFAB_NAME);
        Engine.Step();
        // A one-star rating followed by Not Now marks the app as reviewed.
        popup.OnStarPressed(1);
        popup.OnNotNowPressed();
        Assert.Equal(true, Saved()["APP_REVIEWED"]);
    }
}
