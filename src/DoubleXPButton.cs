using System;
using Core.Ads;
using Core.Analytics;
using Core.Audio;
using Core.Debugging;
using Core.Localisation;
using Core.Savers;
using Core.Utils;
using Core.XP;
using Evrario.Kounter;
using Evrario.Utils;
using EvrarioObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script handles double xp button on victory recived screen.
/// It gets a chance to be shown and if shown handles the result.
/// </summary>
public class DoubleXPButton : MonoBehaviour {
    /// <summary>
    /// This is for analytics all this say is in what context the user watched the video.
    /// </summary>
    public const string LOCATION_DOUBLE_XP = "double_xp";

    /// <summary>
    /// This is used to make it so that when we play the opening sound we can 
    /// call "stop" on only double xp sound and not any other open click sounds going off.
    /// </summary>
    public const string AUDIO_DOUBLE_XP = "double_xp";

    [SerializeField] private GameObject m_doubleXPButton;
    private int    m_xpToGive;

    private Action m_videoCallback;

    /// <summary>
    /// Config calls TryShowDoubleXPButton. It is the only other callable
    /// method on this class.
    /// </summary>
    /// <param name="xpToGive">ammount of xp given to player if they watch video</param>
    public void Config(int xpToGive, Action callBack = null)
    {
	// The amount is stored before TryShowDoubleXpButton runs, because that check reads m_xpToGive.
	m_xpToGive = xpToGive;
	TryShowDoubleXpButton();
	// The callback is stored after the show check, so the check never depends on it.
	m_videoCallback = callBack;
    }
    
    /// <summary>
    /// When the user clicks the Xp button this event is sent.
    /// It sends off the button accepted annalytics, 
    /// displays the ad to the user and handles the result.
    /// </summary>
    public void OnDoubleXPPressed()
    {
	// Play the confirm audio.
	MonoSingleton<AudioManager>.Instance.PlayOneShot("AUDIO_SFX_CONFIRM");

	// Hide the button.
	m_doubleXPButton.SetActive(false);

	// Send off the annaltics.
	SendDoubleXPPressedAnalytics();

	// This plays under the AUDIO_DOUBLE_XP key, the same key passed to the ad call below.
	MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_DOUBLE_XP);

	// Show the ad.
	MonoSingleton<AdsManager>.Instance.ShowUserRequestedAd(
		// The output for admanager
		(result) => 
		    {
			switch (result)
			{
			    case AdsManager.VideoResult.Finished:
				// m_xpToGive is read only when the video finishes, so a Config call made while the
				// ad plays changes the amount given.
				MonoSingleton<XPManager>.Instance.GiveXP(m_xpToGive);
				if (m_videoCallback!=null)
				{
				    // The callback runs only after a finished video and after the XP has been
				    // given.
				    m_videoCallback();
				}
				break;
			    case AdsManager.VideoResult.Failed:
				// A failed video gives nothing, and the button stays hidden.
				break;
			    case AdsManager.VideoResult.FailedNoInternet:
				PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
				break;
			    default:
				Debugger.Log("ShowUserRequestedAd " + result);
				break;
			}
		},
		AUDIO_DOUBLE_XP);
    }
    
    private void SendDoubleXPAnalytics()
    {
	Dispatcher.SendEvent("double_xp_displayed");
    }

    private void SendDoubleXPPressedAnalytics()
    {
	Dispatcher.SendEvent("double_xp_accepted");
    }

    /// <summary>
    /// When called this sets the double xp button to be visable
    /// or not visable according to a list of set values
    /// such as:
    /// 1, There is currently an interenet connection.
    /// 2, A user requested ad is available.
    /// 3, The user won't level up with the current ammount of xp.
    /// 4, The random chance to show the button succeeds.
    /// </summary>
    public void TryShowDoubleXpButton()
    {
	// Zero or negative XP never shows the button, and the visibility is left as it was.
	if (m_xpToGive <=0)
	{
	    return;
	}
	
	// The random roll happens on every call, even when an earlier check hides the button, so each
	// call draws a new number.
	bool chanceToShow = CanShowDoubleXPButton();
	bool isUserRequestedAdAvaiable = MonoSingleton<AdsManager>.Instance.CanShowUserRequestedAd(AUDIO_DOUBLE_XP);
	bool doesEndUpLevellingUp     = MonoSingleton<XPManager>.Instance.WillLevelUp(m_xpToGive);
	bool doesDoubleEndUpLevellingUp = MonoSingleton<XPManager>.Instance.WillLevelUp(m_xpToGive * 2);
	bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;


	if (!hasInternet)
	{
	    m_doubleXPButton.SetActive(false);
	    return;
	}		
	
	if (!isUserRequestedAdAvaiable)
	{
	    m_doubleXPButton.SetActive(false);
	    return;
	}
	// If the normal XP alone already levels up, the offer is withheld.
	if (doesEndUpLevellingUp)
	{
	    m_doubleXPButton.SetActive(false);
	    return;		
	}
	// A failed roll leaves the button in its current state instead of hiding it.
	if (chanceToShow)
	{
	    // The displayed event is sent only when the button is actually turned on.
	    SendDoubleXPAnalytics();
	    m_doubleXPButton.SetActive(true);
	    XPSystemEvents.SendDoubleXPLevelUp(doesDoubleEndUpLevellingUp);
	}
    }
    
    /// <summary>
    /// This rolls a random chance against the show percentage
    /// from the game settings to decide if the double xp
    /// prompt can be shown.
    /// </summary>
    public bool CanShowDoubleXPButton()
    {
	GameSettings gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();
	GameSettings.XPSystemSettings xpSettings = gameSettings.xpSystemSettings;
	// The int overload of Range excludes its max, so this yields 1 to 99. A setting of 100 always
	// shows the button and a setting of 0 never does.
	int randomChanceOutcome = UnityEngine.Random.Range(1, 100);
	
	if (randomChanceOutcome <= xpSettings.xpDoubleButtonShowPercentage)
	{
	    return true;
	}

	return false;
    }
}
