using System;
using System.Collections;
using Core.Audio;
using Core.Events;
using Core.Localisation;
using Core.Utils;
using Core.XP;
using Evrario.Kounter;
using Evrario.Utils;
using EvrarioObjects;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class can be applied to tooltips or bars that want to grab feedback from the
/// XPManager and display them back to the UI element.
/// </summary>
public class XPBar : UI.Screen
{
    private const float REWARD_SCREEN_DELAY = 0.5f;

    private const string ANIM_XPBAR0TO100PERCENT = "XPBar0to100Percent";
    private const string ANIM_DEFAULTSTATE       = "DefaultState";
    private const string ANIM_XPBARNOTGLOW       = "XPBarNotGlow";
    private const string ANIM_XPBARGLOW       = "XPBarGlow";
    private const string ANIM_DEFAULT            = "Default";
    private const string ANIM_XPTOOLTIPHIDE      = "XPToolTipHide";
    private const string ANIM_XPTOOLTIPREVEAL    = "XPToolTipReveal";
    
    
    [SerializeField] protected UIAnimator m_toolTipAnim;
    [SerializeField] private Text m_XPText;
    [SerializeField] private Text m_xpBarText;
    [SerializeField] private Text m_levelText;
    [SerializeField] protected Animator   m_barAnim;
    [SerializeField] protected Animator   m_flashingBarAnim;

    [SerializeField] private UI.Screen m_rewardScreen = null;

    [SerializeField] private ParticleSystem m_rewardBalls;

    [SerializeField] private AudioSource m_audioSource;

    private int   m_barMax;
    private float m_barValue;
    private float m_floatTempBarValue;
    private float m_numPerFrame;
    private float m_target;
    private float m_maxTime = 3f;
    private float m_xpBarSFXVolume = 1f;

    private bool            m_popBackAfterDismiss = false;
    private bool            m_isAllowedToLerp     = true;
    private bool            m_hasLeveledUp        = false;
    private Action          m_barInterruptCallback;
    
    #region UnityCalls
    protected override void Awake()
    {
        base.Awake();
        // m_barAnim.Play needs the animator set up while the object is active, so the bar is
        // initialised in Awake.
        SetValues();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-activation resets the animator, so it is frozen again at the shown value; the lerp
        // then goes on to any XP given while the bar was hidden.
        m_barAnim.speed = 0;
        HandleUpdateXP();
    }

    /// <summary>
    /// This sets some values that need to be run on awake
    /// to overcome limitations with the animator such as calling play
    /// when the gameObject is inactive. OnEnable freezes the animator again.
    /// </summary>
    private void SetValues()
    {
        // A speed of 0 freezes the animator, so the normalised time passed to Play becomes the
        // fill fraction.
        m_barAnim.speed = 0;

        SetText(MonoSingleton<XPManager>.Instance.GetXP());
        SetInitBar();
        //default bar value
        m_barMax = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        //get current value
        m_barValue = MonoSingleton<XPManager>.Instance.GetXP();

        // The float accumulator starts at the real value so the first lerp step continues from it.
        m_floatTempBarValue = m_barValue;
        if (m_audioSource != null)
        {
            // The inspector volume is remembered so the volume can be restored after muting.
            m_xpBarSFXVolume = m_audioSource.volume;
        }

        m_rewardBalls.Stop();
    }

    protected override void Start()
    {
        base.Start();


        XPSystemEvents.XPUpdated           += HandleXPUpdated;
        XPSystemEvents.LevelUp             += LevelUpEvent;
		XPSystemEvents.DoubleXPLevelUp	   += SetBarFlash;
        UIEvents.XPRewardClosed				+= XPRewardScreenClosed;

        // This runs after the event subscriptions so that a pending level-up reaches LevelUpEvent.
        MonoSingleton<XPManager>.Instance.CheckLevelUpSinceReturning();
    }

	private void XPRewardScreenClosed()
	{
		SetBarFlash(false);
		// The reward screen has taken over the old level, so the display restarts from 0.
		m_barValue = 0;
		SetText(m_barValue);
	}

    private void SetText(float textValue)
    {
        int newNextLevelValue = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        //set text
        m_XPText.text = ((int) textValue) + "/" + newNextLevelValue;
    }

    public void SetInitBar()
    {
        if (m_levelText != null)
        {
            int level = MonoSingleton<XPManager>.Instance.GetLevel();
            m_levelText.text = level.ToString();
        }

        int newNextLevelValue = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        // If GetNextLevelXPForLevel returns 0, the division gives an infinite or NaN fraction.
        float tval = (float) MonoSingleton<XPManager>.Instance.GetXP() / newNextLevelValue;
        m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, tval);
    }

    public void SetBarFlash(bool flash)
    {
        if (m_flashingBarAnim != null)
        {
            if (!flash)
            {
                m_flashingBarAnim.Play(ANIM_XPBARNOTGLOW);    
            }
            else
            {
                m_flashingBarAnim.Play(ANIM_XPBARGLOW);    
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        XPSystemEvents.XPUpdated -= HandleXPUpdated;
        XPSystemEvents.LevelUp   -= LevelUpEvent;
		XPSystemEvents.DoubleXPLevelUp   -= SetBarFlash;
		UIEvents.XPRewardClosed -= XPRewardScreenClosed;
	}
    #endregion

    /// <summary>
    /// Whenever the XPManager confirms there is an update this Event happens.
    /// The Events goal to lerp the text values and the bar values to their values.
    /// </summary>
    /// <param name="xp"></param>
    protected virtual void HandleXPUpdated(int xp)
    {
        GameSettings gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.XPSystemSettings xpSettings = gameSettings.xpSystemSettings;
        // The speed math below works in XP units. For example, 200 XP to go at 2 per frame with
        // a fixedDeltaTime of 0.02 gives 2s.
        m_target = xp;        
        //target - current
        float xpToGo = m_target - m_barValue;
        //sets how fast it goes through bar
        m_numPerFrame = xpSettings.xpBarValueToGivePerFrame;
        // The XP to go divided by the XP per frame gives the frames, times the frame time.
        float totalTime = (xpToGo / m_numPerFrame) * Time.fixedDeltaTime;

        m_maxTime = xpSettings.xpBarMaxWaitTime;
        if (totalTime > m_maxTime)
        {
            // When the estimate exceeds the max wait, the step grows so the fill ends within it.
            m_numPerFrame = m_numPerFrame * (totalTime / m_maxTime);
        }

        m_floatTempBarValue = m_barValue;

        // Particles and the looping sound start only when they are idle, so updates that arrive
        // mid-fill do not restart them.
        if (!m_rewardBalls.isPlaying)
        {
            var main = m_rewardBalls.main;
            main.duration = totalTime;
            m_rewardBalls.Play();
            m_rewardBalls.gameObject.SetActive(true);
            PlayLoopingXPSound();
        }
    }

    /// <summary>
    /// Play the xp gaining looping sfx if its available.
    /// </summary>
    private void PlayLoopingXPSound()
    {
        if (m_audioSource != null)
        {
            m_audioSource.Play();
        }
    }

    private void StopLoopingXPSound()
    {
        if (m_audioSource != null)
        {
            m_audioSource.Stop();
        }
    }

    /// <summary>
    /// After a delay, called if the XPBar has Levelled Up.
    /// This will push the XPRewardScreen On.
    /// This will also update all the XP values.
    /// </summary>
    /// <param name="delay">Seconds after which it show the screen</param>
    private IEnumerator ShowRewardScreenAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        UI.Screen rewardScreenUI =
            MonoSingleton<ScreenManager>.Instance.PushScreen(m_rewardScreen);
        XPRewardScreen rewardScreen =
            rewardScreenUI.gameObject.GetComponent<XPRewardScreen>();
        rewardScreen.Config(ReturnToScreen);

        //now we do the OnLevelcall
        m_isAllowedToLerp = false;
        // The fill restarts from empty for the new level.
        m_floatTempBarValue = 0;

        // Removing the value that the reward screen has at this point
        // as we are going to start filling up the new level. The reward
        // screen consumes the old level.

        // Calculating the amount we have left over after leveling up.
        // If we have any.
        m_target = m_target - m_barMax;

        // Set it so we can see the effect of the overflow of XP.
        // Because we got a lot of XP and leveled up.
        if (m_target < 0)
        {
            // This happens is we got enough xp to level up but nothing left over.
            m_target = 0;
        }
        else
        {
            // This happens if we got enough xp to level up and we have some xp left over.
            // We have to apply it to the bar.
            MonoSingleton<XPManager>.Instance.LeftOverXP((int) m_target);
        }
       
        //set values
        m_barMax = MonoSingleton<XPManager>.Instance.GetNextLevelXPForLevel();
        // The text is set before m_barValue is zeroed, so it still shows the previous value
        // briefly.
        SetText(m_barValue);
        SetInitBar();

        //Set the m_barValue to 0.
        m_barValue = 0;
    }

    public bool GetHasLeveledUp()
    {
        return m_hasLeveledUp;
    }

    /// <summary>
    /// If a level up happened, 
    /// here we will show the tool tip and send off an event which
    /// will show a reward screen. After that we are going 
    /// not allow more lerps until the player confirms they
    /// have accepted the rewards.
    /// </summary>
    protected virtual void LevelUpEvent()
    {
        m_hasLeveledUp = true;

        // The coroutine can only run while the bar is active. When it is inactive, m_hasLeveledUp
        // stays true and blocks lerping until ReturnToScreen.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ShowRewardScreenAfterDelay(REWARD_SCREEN_DELAY)); 
        }
    }

    /// <summary>
    /// InterruptBar is what is called along with the XPManager TryAddXP call.
    /// This function results in one of two outcomes,
    /// 1) If at the end of the bar we have not leveled we complete the bar from where we are now
    /// to the target we were previously crawling towards.
    /// 2) If we have, we level up the player and animate a reward screen instead and then increase
    /// the bar to where it should have been.
    /// </summary>
    public void InterruptBar(Action callBack, bool popBackAfterDismiss = false)
    {
        // Skip if a delegate is already waiting or we are in the middle of a level up
        if (m_barInterruptCallback != null || m_hasLeveledUp)
        {
            // Only one interrupt can be pending at a time, and none can start during a level-up.
            return;
        }

        // Make sure the bar has no flashes
        SetBarFlash(false);

        // Lerping is paused while the bar jumps, then re-enabled at the end.
        m_isAllowedToLerp = false;
        m_popBackAfterDismiss = popBackAfterDismiss;

        // If no level-up occurs, the callback runs immediately. Otherwise it is held until
        // ReturnToScreen, after the reward screen.
        if (!MonoSingleton<XPManager>.Instance.CheckLevelUp((int) m_target))
        {
            // If we don't level when we get xp we don't need 
            // to worry about interrupting, we can just go with
            // whatever action the user wanted to take
            
            if (callBack != null)
            {
                callBack();
            }
        }
        else
        {
            // If the bar will level 2) occurs
            m_barInterruptCallback = callBack;
        }
        // Will clamp the target XP to fit inside the available space, This
        // will mean that even if we have leveled the bar will animate
        // to and end gently rather than abruptly
        m_floatTempBarValue = Mathf.Clamp(m_target, 0, m_barMax);

        // The jump uses the unclamped m_target, so past a level the fraction exceeds 1 and the
        // animation sits at its end.
        HandleXPBarAnimInterrupt();

        m_isAllowedToLerp = true;
    }

    /// <summary>
    /// After the Xp bar has completed the calls from the callback 
    /// should be converted to a call to this function from the ui element of choice.
    /// </summary>
    public void ReturnToScreen()
    {
        // Clearing this flag resumes Update's lerp and lets InterruptBar run again.
        m_hasLeveledUp = false;
        m_isAllowedToLerp = true;

        if (MonoSingleton<XPManager>.Instance.HasUserHitLevelCap())
        {
            MonoSingleton<XPManager>.Instance.SetXPToLevelCap();
            SetText(MonoSingleton<XPManager>.Instance.GetXP());
            SetInitBar();
        }
        
        // Leftover XP beyond the level keeps filling the bar; with none left, the particles stop.
        if (m_target > m_barValue)
        {
            PlayLoopingXPSound();
        }
        else
        {
            m_rewardBalls.Stop();
            m_rewardBalls.gameObject.SetActive(false);
        }

        // The reward screen is popped unless a held callback exists and no pop was requested, in
        // which case that callback is expected to handle navigation.
        if (m_popBackAfterDismiss || m_barInterruptCallback == null)
        {
            MonoSingleton<ScreenManager>.Instance.PopScreen();
        }

        if (m_barInterruptCallback != null)
        {
            // The field is cleared after the call. A callback that calls InterruptBar is rejected
            // by the pending check, because the field is not yet null.
            m_barInterruptCallback();
            m_barInterruptCallback = null;
        }
    }
    
    /// <summary>
    /// This is the lerp function, this update loop is super simple,
    /// it checks if the bar hasn't reached its value and that it is
    /// allowed to lerp, if so then,
    /// we calculate how much we want to add per frame,
    /// then we update the visual text of the tooltip.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (m_target > m_barValue)
        {
            if (m_isAllowedToLerp && !m_hasLeveledUp)
            {
                m_floatTempBarValue += m_numPerFrame;
                // The bar is clamped to its target, so the last step shows no XP that was not
                // given, and to m_barMax, so a gain that passes the level stops at full until the
                // level-up resets it.
                m_barValue = Mathf.Clamp(m_floatTempBarValue, 0, Mathf.Min(m_target, m_barMax));
                
                HandleUpdateXP();
                // Level-up is checked every frame with the shown value, so the event fires when
                // the bar visibly fills.
                MonoSingleton<XPManager>.Instance.CheckLevelUp((int) m_barValue);
            }
        }
        else
        {
            StopLoopingXPSound();
        }
        // This runs every frame, even when idle, so settings or pause changes mute the loop at
        // once.
        UpdateLoopingSFXVolume();
    }

    private void UpdateLoopingSFXVolume()
    {
        if (m_audioSource != null)
        {
            if (!MonoSingleton<AudioManager>.Instance.AudioEnabled
                || !MonoSingleton<AudioManager>.Instance.SFXEnabled
                || Time.timeScale == 0)
            {
                m_audioSource.volume = 0;
            }
            else
            {
                m_audioSource.volume = m_xpBarSFXVolume;
            }
        }
    }

    private void HandleXPBarAnimInterrupt()
    {
        // Will show us how far the bar is in percentage.
        float val = (m_target / m_barMax);
        m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, val);

        SetText(m_target);
    }

    private void HandleUpdateXP()
    {
        // Will show us how far the bar is in percentage.
        float val = (m_barValue / m_barMax);
        m_barAnim.Play(ANIM_XPBAR0TO100PERCENT, 0, val);

        SetText(m_barValue);
    }

    /// <summary>
    /// For a tooltip we need to show how much xp we need to get before leveling
    /// Based on where the bar value is
    /// </summary>
    private void UpdateToolTip()
    {
        // For example, with a max of 500 and a bar at 320.7, the tooltip reads 180, because the
        // value is truncated before the subtraction.
        int xpRemaining = m_barMax - (int) m_barValue;

        m_xpBarText.text = string.Format(TextManager.Get("XPBar.ToolTipText"), xpRemaining.ToString());
    }

    /// <summary>
    /// This function is used when the player hasn't got enough xp to level up again.
    /// so its always called when the XP was taken not from a level up.
    /// </summary>
    /// <param name="duration">how long we show the tooltip</param>
    public void ShowToolTip(float duration)
    {
        UpdateToolTip();
        m_toolTipAnim.PlayAnimation(ANIM_XPTOOLTIPREVEAL);
        StartCoroutine(HideToolTip(duration));
    }

    public void ShowToolTip()
    {
        UpdateToolTip();
        m_toolTipAnim.PlayAnimation(ANIM_XPTOOLTIPREVEAL);
    }

    /// <summary>
    /// Timer to hide xp toolTip.
    /// </summary>
    /// <param name="duration">Seconds it should wait before hiding</param>
    private IEnumerator HideToolTip(float duration)
    {
        yield return new WaitForSeconds(duration);
        m_toolTipAnim.PlayAnimation(ANIM_XPTOOLTIPHIDE);
    }
}
