using Core.Utils;
using Core.Analytics;
using System;
using System.IO;
using Core.UI;
using Kanga;
using Kanga.Utils;

/// <summary>
/// Manages all rate the game functionality
/// </summary>
public class RateAppManager : MonoSingleton<RateAppManager>, MenuObserver.IDelegate
{
    /// <summary>
    /// Persists reviewed, positive-not-now and session count across runs as JSON in
    /// persistentDataPath.
    /// </summary>
    private const string SAVE_FILE = "rate_app_settings.txt";

    // App store review variables
    const string APP_REVIEWED = "APP_REVIEWED";
    
    // User Preferences variables

    const string APP_RATED_POSITIVE = "APP_RATED_POSITIVE";
    // Number of sessions since the user has the user asked 'Not now'.
    // If the user isn't happy with the game after asking 'not now', promt them with feedback
    // If the user is happy with the game after asking 'not now', promt them with review
    const string SESSIONS_SINCE_RATING_NOT_NOW_KEY = "SESSIONS_SINCE_RATING_NOT_NOW";

    const string MIN_IOS_VERSION_FOR_NATIVE_RATING = "10.3";

    const int NUM_INTERESTS = 4;
    private class TriggerGroup
    {
        public bool triggered;
    }
    /// <summary>
    /// All three groups must be triggered before the popup shows. Interests 2 and 3 share group 2,
    /// so either one of them fills that group.
    /// </summary>
    TriggerGroup[] m_triggers = new TriggerGroup[3];


    bool m_appReviewed;
    bool m_appRatedPositiveNotNow;
    /// <summary>
    /// 1000 makes a first run, or a new version, already past any sessions-since-not-now threshold.
    /// </summary>
    int m_sessionsSinceRatingNotNow = 1000;
    ScreenID m_popupScreen = ScreenID.CHALLENGES_SCREEN;

    /// <summary>
    /// Each run increments the session count and saves it, then reports it to MenuObserver. A new
    /// version resets the count to 1000 and allows another review.
    /// </summary>
    protected override void Init()
    {
        string assetsFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, SAVE_FILE);
        if (File.Exists(assetsFilePath))
        {
            string fileContents = File.ReadAllText(assetsFilePath);
            System.Collections.Hashtable jsonData = JSON.JsonDecode(fileContents) as System.Collections.Hashtable;
            if (jsonData != null)
            {
                m_appReviewed = jsonData[APP_REVIEWED] != null ? (bool)jsonData[APP_REVIEWED] : m_appReviewed;
                m_appRatedPositiveNotNow = jsonData[APP_RATED_POSITIVE] != null ? (bool)jsonData[APP_RATED_POSITIVE] : m_appRatedPositiveNotNow;
                // This cast assumes the decoder returns an int for numbers. Any other numeric type
                // makes the unboxing cast throw.
                m_sessionsSinceRatingNotNow = jsonData[SESSIONS_SINCE_RATING_NOT_NOW_KEY] != null ? (int)jsonData[SESSIONS_SINCE_RATING_NOT_NOW_KEY] : m_sessionsSinceRatingNotNow;
            }

            if (MonoSingleton<Server>.Instance.IsNewVersion)
            {
                m_sessionsSinceRatingNotNow = 1000;
                m_appReviewed = false;
            }
        }

        m_sessionsSinceRatingNotNow++;
        WriteOutSettings();
        
        MonoSingleton<MenuObserver>.Instance.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_RATING_NOT_NOW, m_sessionsSinceRatingNotNow);
    }
    
    public void SetPopupScreen(ScreenID screen)
    {
        m_popupScreen = screen;
    }

    /// <summary>
    /// Write out the rate manager settings to disk
    /// </summary>
    private void WriteOutSettings()
    {
        string assetsFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, SAVE_FILE);

        System.Collections.Hashtable saveData = new System.Collections.Hashtable();
        saveData.Add(APP_REVIEWED, m_appReviewed);
        saveData.Add(APP_RATED_POSITIVE, m_appRatedPositiveNotNow);
        saveData.Add(SESSIONS_SINCE_RATING_NOT_NOW_KEY, m_sessionsSinceRatingNotNow);

        string savedData = JSON.JsonEncode(saveData);


        // Deleting first makes AppendText start from an empty file, so the write replaces the old
        // contents.
        if (File.Exists(assetsFilePath))
            File.Delete(assetsFilePath);

        StreamWriter fileWrite = File.AppendText(assetsFilePath);
        fileWrite.Write(savedData);
        fileWrite.Close();
    }

    protected override void Awake()
    {
        base.Awake();
        Evrario.Utils.EvrarioEvents.GameSettingsUpdated += HandleRecievedGameSettings;
    }
    /// <summary>
    /// The handler unsubscribes itself, so interests are registered only on the first settings
    /// update.
    /// </summary>
    private void HandleRecievedGameSettings()
    {
        Evrario.Utils.EvrarioEvents.GameSettingsUpdated -= HandleRecievedGameSettings;
        RetrieveSettings();
    }

    /// <summary>
    /// Register with the menu observer to get notified when to show the rating popup
    /// </summary>
    public void RetrieveSettings()
    { 

        // Check that we aren't already reviewed
        if(m_appReviewed)
        {
            return;
        }

        //more sessions until show rate popup if not now has been pressed
        EvrarioObjects.GameSettings v_gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();

        MenuObserver.Interest[] interest = new MenuObserver.Interest[NUM_INTERESTS];

        // Initialise Groups
        for (int i = 0; i < m_triggers.Length; i++)
        {
            if (m_triggers[i] == null)
            {
                m_triggers[i] = new TriggerGroup();
            }
        }


        // GREATER with threshold minus 1 means at least the threshold. For example,
        // ratingSessionsSinceUpdate 3 fires at 3 or more sessions.
        interest[0] = MenuObserver.GenerateInterest(
            ScreenID.START_SCREEN,
            MenuObserver.Triggers.SESSIONS_SINCE_UPDATE,
            Operator.GREATER,
            v_gameSettings.ratingsSettings.ratingSessionsSinceUpdate - 1,
            m_triggers[0]);

        interest[1] = MenuObserver.GenerateInterest(
            ScreenID.START_SCREEN,
            MenuObserver.Triggers.SESSIONS_SINCE_RATING_NOT_NOW,
            Operator.GREATER,
            v_gameSettings.ratingsSettings.ratingsessionsSinceNotNow - 1,
            m_triggers[1]);

        interest[2] = MenuObserver.GenerateInterest(
            ScreenID.START_SCREEN,
            MenuObserver.Triggers.TIMES_HIGHSCORE_BEATEN,
            Operator.GREATER,
            v_gameSettings.ratingsSettings.ratingTimesHighScoreBeaten - 1,
            m_triggers[2]);

        interest[3] = MenuObserver.GenerateInterest(
            m_popupScreen,
            MenuObserver.Triggers.COMPLETED_CHALLENGE,
            Operator.GREATER,
            v_gameSettings.ratingsSettings.ratingChallenges - 1,
            m_triggers[2]);

        MenuObserver.Observer observer = new MenuObserver.Observer();
        observer.name = this.name;
        observer.interests = interest;
        observer.observerInterface = this;

        MonoSingleton<MenuObserver>.Instance.RegisterInterests(observer);

    }

    /// <summary>
    /// Returns true if the app has been reviewed
    /// </summary>
    public bool IsAppReviewed()
    {
        return m_appReviewed;
    }

    /// <summary>
    /// Returns true if the user is feeling positive about the game
    /// </summary>
    public bool IsRatedPositive()
    {
        return m_appRatedPositiveNotNow;
    }

    /// <summary>
    /// Sets that the user is feeling positive about game
    /// </summary>
    public void SetAppRatedPositiveNotNow()
    {
        m_appRatedPositiveNotNow = true;
        m_sessionsSinceRatingNotNow = 0;
        WriteOutSettings();
    }

    /// <summary>
    /// Sets that the app has been reviewed
    /// </summary>
    public void SetAppReviewed()
    {
        m_appReviewed = true;
        WriteOutSettings();
    }

    public void GoToReviewPage()
    {
        SetAppReviewed();
            
        UnityEngine.Application.OpenURL(AppStoreURL());
    }

    public void GoToRateUsPage()
    {
        UnityEngine.Application.OpenURL(AppStoreURL());
    }

    string AppStoreURL()
    {
        string url;
        EvrarioObjects.GameSettings v_gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();

        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            url = v_gameSettings.links.appstoreAndroidURL;
        }
        else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            url = v_gameSettings.links.appstoreIOSURL;
        }
        else
        {
            url = v_gameSettings.links.appstoreURL;
        }

        return url;
    }

    public void PopupClosed(int buttonIndex)
    {
        WriteOutSettings();
    }
    
    /// <summary>
    /// Called when the Menu Observer triggers an interesting event
    /// </summary>
    /// <param name="data"></param>
    public void Notify(System.Object data)
    {
        bool show = true;
        if (data != null)
        {
            ((TriggerGroup)data).triggered = true;
        }

        for (int i = 0; i < m_triggers.Length; i++)
        {
            if (!m_triggers[i].triggered)
            {
                show = false;
            }
        }

        //If all the groups have triggered
        if (show)
        {
            SendShowRateAppEvent();

            // All interest sets have been triggered, remove the flags to try again
            for (int i = 0; i < m_triggers.Length; i++)
            {
                m_triggers[i].triggered = false;
            }
        }
    }

    /// <summary>
    /// Send event to show the rate app popup
    /// </summary>
    private void SendShowRateAppEvent()
    {
        // The show is dropped rather than queued when another popup is open, but the groups are
        // still reset.
        if(!PopupBase.IsTherePopupActive())
        {
            PopupBase.ShowPopup<RateUsPopUp>(RateUsPopUp.PREFAB_NAME);
        }
    }
}
