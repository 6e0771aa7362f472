/*
 * Runs the XP reward popup. Start asks XPManager for an item, shows its image, name and rarity
 * text, and plays the reveal. The player opens the box and may reroll by watching an ad, which
 * swaps in another item. Then Close or Equip grants the item, sends analytics and plays the exit
 * animation, whose end runs CloseCallback and the callback given to Config. The
 * m_isUnlockAnimPlaying flag gates every button handler, and the animation completion callbacks
 * clear it.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.XP;
using EvrarioObjects;
using Core.Localisation;
using Evrario;
using Evrario.Market;
using System;
using Core.Analytics;
using Core.Ads;
using Core.Audio;
using Core.Utils;
using Core.Notifications;

//Screen for XP rewards
public class XPRewardScreen : UI.Screen
{
    /// <summary>
    /// Animator state names, audio keys, the ad placement and the notification category passed to
    /// the respective managers.
    /// </summary>
    const string INVENTORY = "inventory";
    const string REWARD_REROLL = "RewardReroll";
    const string ANIM_XPREWARDSEQUENCEREVEAL = "XPRewardSequenceReveal";
    const string ANIM_XPBOXATTRACTLOOP = "XPBoxAttractLoop";
    const string ANIM_REWARDOPEN = "RewardOpen";
    const string ANIM_XPREWARDSEQUENCEEXIT = "XPRewardSequenceExit";
    const string ANIM_REWARDOPENEDLOOP = "RewardOpenedLoop";
    const string ANIM_DEFAULT = "Default";
    const string AUDIO_REROLL_PRESSED = "AUDIO_XP_REROLL";
    const string AUDIO_EQUIP_PRESSED = "AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED";
    const string AUDIO_BACK = "AUDIO_XP_AUDIO_BACK";
    const string GIFT_BOX_FALLS = "GIFT_BOX_FALLS";
    const string GIFT_BOX_SQUEEZE = "GIFT_BOX_SQUEEZE";
    const string GIFT_BOX_OPEN = "GIFT_BOX_OPEN";
    /// <summary>
    /// Set only after a fully watched reroll ad, before m_item is replaced, so the prize_reroll
    /// event can report both items.
    /// </summary>
    string m_oldClientIDOfReward = string.Empty;

    [SerializeField] private Text m_cupName;
    [SerializeField] private Image m_cupImage;
    [SerializeField] private Text m_chanceText;
    [SerializeField] private GameObject m_rerollButton;
    [SerializeField] private GameObject m_laterButton;

    private Action m_closeCallback;
    private InventoryItem m_item;
    private InventoryItemAccessor m_itemInfo;
    /// <summary>
    /// Set as soon as the ad is requested, so repeat presses are ignored while it plays; reset only
    /// when the ad is not finished.
    /// </summary>
    private bool m_rerolled = false;
    private bool m_didEquip = false;
    /// <summary>
    /// True while an intro, open or exit animation runs; Reroll, Open, Close and Equip do nothing
    /// until a completion callback sets it back to false.
    /// </summary>
    private bool m_isUnlockAnimPlaying = false;
    /// <summary>
    /// Stops the box from being opened twice; a reroll clears it so the new item's box can be
    /// opened.
    /// </summary>
    private bool m_hasOpened = false;

    protected override void Start()
    {
        base.Start();
        TryShowLaterButton();
        MonoSingleton<AudioManager>.Instance.PlayOneShot(GIFT_BOX_FALLS, (int)AudioManager.AudioChannel.SFX, 1);
        UIEvents.SendXPRewardOpened();
        m_item = MonoSingleton<XPManager>.Instance.CalculateItemToUnlock(string.Empty);

        // Null means nothing was found to unlock; the texts stay unset and Close or Equip then
        // grants nothing.
        if(m_item != null)
        {
            m_itemInfo = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(m_item);
            ConfigPopUp();
        }
        else
        {
            Core.Debugging.Debugger.Log("CalculateItemToUnlock returned null. Check Game Settings for correct unlock data.");
        }

        int itemsLeft = MonoSingleton<XPManager>.Instance.NumberOfItemsLeftToUnlock();

        // Reroll is offered only when more than one item remains, the device has a network, and
        // the ads manager allows the RewardReroll placement.
        if (itemsLeft > 1 && !m_rerolled && Application.internetReachability != NetworkReachability.NotReachable)
        {
            m_rerollButton.SetActive(MonoSingleton<AdsManager>.Instance.CanShowUserRequestedAd(REWARD_REROLL));
        }
        else
        {
            m_rerollButton.SetActive(false);
        }

        m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEREVEAL, IntroAnimFinished);
        // Input stays locked until IntroAnimFinished runs at the end of the reveal.
        m_isUnlockAnimPlaying = true;
    }

    private void TryShowLaterButton()
    {
        //Get data from GameObjects
        GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.XPSystemSettings xpSettings = gameSettings.xpSystemSettings;

        // Example: with delayLaterButtonForXLevels at 2, level 4 gives 3, which is more than 2, so
        // Later shows; level 3 gives 2, so it stays hidden.
        int currentLevel = MonoSingleton<XPManager>.Instance.GetLevel() - 1;

        if (currentLevel > xpSettings.delayLaterButtonForXLevels)
        {
            SetLaterButtonActive(true);
        }
        else
        {
            SetLaterButtonActive(false);
        }
    }

    private void SetLaterButtonActive(bool active)
    {
        if (m_laterButton != null)
        {
            m_laterButton.SetActive(active);
        }
    }

    private void ConfigPopUp()
    {
        m_cupImage.sprite = m_itemInfo.displayImage;
        m_cupName.text = TextManager.Get(m_itemInfo.localisationKey);

        ItemRarity rarity = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItemRarietyWithClientID(m_itemInfo.clientID);
        // Fills the localised RarityItem format with the localised rarity name and then the item's
        // category name.
        string text = string.Format(TextManager.Get("XPRewardScreen.RarityItem"), TextManager.Get(rarity.name), TextManager.Get(m_itemInfo.categoryLocalisationKey));
        m_chanceText.text = text;
    }

    public void OnRerollPressed()
    {
        // Checked before the other guards, so the no-connection popup appears even when the press
        // would otherwise be ignored.
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;

        if (!connected)
        {
            Core.Utils.PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            return;
        }

        if (!m_rerolled && !m_isUnlockAnimPlaying)
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_REROLL_PRESSED,
                (int)AudioManager.AudioChannel.SFX, 1);
            m_rerolled = true;
            m_hasOpened = false;
            MonoSingleton<AdsManager>.Instance.ShowUserRequestedAd(OnAdFinished, REWARD_REROLL);
        }
    }

    private void OnAdFinished(AdsManager.VideoResult result)
    {
        // Any result other than Finished counts as not watched: the opened loop resumes and the
        // flag allows another reroll, but the button is hidden.
        if (result != AdsManager.VideoResult.Finished)
        {
            //Player did not finish the ad so re enable any buttons disabled
            m_rerolled = false;
            m_uiAnimator.PlayAnimation(ANIM_REWARDOPENEDLOOP);
            m_isUnlockAnimPlaying = false;
            m_rerollButton.SetActive(false);
            return;
        }
        
        m_oldClientIDOfReward = m_item.clientID;
        m_item = MonoSingleton<XPManager>.Instance.CalculateItemToUnlock(m_item.clientID, true);

        m_itemInfo = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(m_item);
        ConfigPopUp();
        m_isUnlockAnimPlaying = false;
        // Played without a completion callback, and input is already unlocked, so buttons respond
        // while the new item is revealed.
        m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEREVEAL);
        m_rerollButton.SetActive(false);
    }

    /// <summary>
    /// The opener must call this to learn when the screen has finished closing; without it
    /// CloseCallback only sends events.
    /// </summary>
    public void Config(Action closeScreenCallBack)
    {
        m_closeCallback = closeScreenCallBack;
    }

    public void OnUnlockItemPressed()
    {
        if (!m_isUnlockAnimPlaying && !m_hasOpened)
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(GIFT_BOX_SQUEEZE, (int)AudioManager.AudioChannel.SFX, 1);
            m_hasOpened = true;
            m_isUnlockAnimPlaying = true;
            m_uiAnimator.PlayAnimation(ANIM_REWARDOPEN, RewardOpenLoop);
        }
    }

    private void SendRewardAnalytics(string clientID, bool equip)
    {
        // prize_awarded carries the current XP level, the item clientID and equip as 1 or 0.
        Dispatcher.Param[] param = new Dispatcher.Param[3];
        param[0] = new Dispatcher.Param();
        param[0].name = "xp_level";
        param[0].value = MonoSingleton<XPManager>.Instance.GetLevel();

        param[1] = new Dispatcher.Param();
        param[1].name = "product_id";
        param[1].value = clientID;

        param[2] = new Dispatcher.Param();
        param[2].name = "equip";
        param[2].value = equip ? 1 : 0;

        Dispatcher.SendEvent("prize_awarded", param);
    }

    private void SendRerollAnalyticEvents(string clientIDOld, string clientIDNew, bool equip)
    {
        Dispatcher.Param[] param = new Dispatcher.Param[3];

        param[0] = new Dispatcher.Param();
        param[0].name = "product_id_new";
        param[0].value = clientIDNew;

        param[1] = new Dispatcher.Param();
        param[1].name = "product_id_old";
        param[1].value = clientIDOld;

        param[2] = new Dispatcher.Param();
        param[2].name = "equip";
        param[2].value = equip ? 1 : 0;

        Dispatcher.SendEvent("prize_reroll", param);
    }

    /// <summary>
    /// Grants the item without equipping it and sends a local notification. Only the animation flag
    /// is checked, so this works whether or not the box was opened.
    /// </summary>
    public void OnClosePressed()
    {
        if (!m_isUnlockAnimPlaying)
        {
            m_isUnlockAnimPlaying = true;
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_BACK,
                (int)AudioManager.AudioChannel.SFX, 1);
            m_didEquip = false;
            // With no item left to unlock, the screen closes and grants nothing.
            if (m_item != null)
            {
                SendRewardAnalytics(m_itemInfo.clientID, m_didEquip);
                MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(m_item.code, 1);
                MonoSingleton<NotificationRefresher>.Instance.SendLocalNotification(m_item.clientID, INVENTORY);
            }
            m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEEXIT, CloseCallback);
        }
    }

    private void CloseCallback()
    {
        UIEvents.SendXPRewardClosed();
        if (m_rerolled)
        {
            // Sent at close rather than at reroll time so the event carries the final equip
            // choice.
            SendRerollAnalyticEvents(m_oldClientIDOfReward, m_item.clientID, m_didEquip);
        }

        if (m_closeCallback != null)
        {
            m_closeCallback();
        }
    }

    /// <summary>
    /// Grants and equips the item in one step; unlike Close, it sends no local notification.
    /// </summary>
    public void OnEquipPressed()
    {
        if (!m_isUnlockAnimPlaying)
        {
            m_isUnlockAnimPlaying = true;
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_EQUIP_PRESSED,
                (int)AudioManager.AudioChannel.SFX, 1);
            m_didEquip = true;
            if (m_item != null)
            {
                SendRewardAnalytics(m_itemInfo.clientID, m_didEquip);
                MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(m_item.code, 1);
                MonoSingleton<InventoryItemThemeManager>.Instance.EquipItem(m_item);
            }
            m_uiAnimator.PlayAnimation(ANIM_XPREWARDSEQUENCEEXIT, CloseCallback);
        }
    }

    public void RewardOpenLoop()
    {
        // The box is open, so input is unlocked for Close, Equip and Reroll.
        m_uiAnimator.PlayAnimation(ANIM_REWARDOPENEDLOOP);
        m_isUnlockAnimPlaying = false;
    }

    public void IntroAnimFinished()
    {
        m_uiAnimator.PlayAnimation(ANIM_XPBOXATTRACTLOOP);
        m_isUnlockAnimPlaying = false;
    }
}
