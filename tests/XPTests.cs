/*
 * Exercises the XP system from gain to reward: the bar counting up over frames with sound and
 * particles, the fill time limits, level-ups that push the reward screen and keep the overflow,
 * rerolls paid by video, the double-XP offer and the bar's place on the canvas. Levels need 100,
 * 150, 200 and 300 XP, and level 5 is the cap. Tests move time with Wait, so the asserted texts
 * show where the animated bar is at each moment.
 */
using System;
using Core.Ads;
using Core.Audio;
using Core.Notifications;
using Core.Utils;
using Core.XP;
using Evrario;
using EvrarioObjects;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class XPTests : GameTest
{
    private static XPManager XP
    {
        get { return MonoSingleton<XPManager>.Instance; }
    }

    private static string TextOf(string objectName)
    {
        return Engine.FindByName(objectName).GetComponent<Text>().text;
    }

    private static bool Active(string objectName)
    {
        return Engine.FindByName(objectName).activeInHierarchy;
    }

    /// <summary>
    /// Writes the same save keys the manager loads, so it has to run before Boot.
    /// </summary>
    private void BootAtLevel(int level, int xp = 0)
    {
        SaveDataManager.SetLong("xp_level", level);
        SaveDataManager.SetLong("xp_value", xp);
        Boot();
    }

    /// <summary>
    /// Waits for the reward screen, opens the box and takes the item, then waits for the bar.
    /// </summary>
    private string TakeReward(bool equip)
    {
        // This wait lets the level-up reach the reward screen; the item name is read before the
        // box is opened.
        Wait(2.6f);
        XPRewardScreen reward = Live<XPRewardScreen>();
        string itemName = TextOf("ItemName");
        reward.OnUnlockItemPressed();
        Wait(0.6f);
        if (equip)
        {
            // Equip and close both end the reward screen; the last wait lets the bar take over
            // again.
            reward.OnEquipPressed();
        }
        else
        {
            reward.OnClosePressed();
        }
        Wait(0.6f);
        return itemName;
    }

    [Fact]
    public void AGainFillsTheBarOverFramesWithParticlesAndTheLoopSound()
    {
        Boot();
        // One frame after a 30 XP gain the bar reads only 2/100, and the loop sound and reward
        // particles are running.
        XP.GiveXP(30);
        Engine.Step();
        Assert.Equal("2/100", TextOf("XPText"));
        Assert.True(Live<XPBar>().GetComponent<AudioSource>().isPlaying);
        Assert.True(Engine.FindByName("RewardBalls").GetComponent<ParticleSystem>().isPlaying);
        // Turning audio off mutes the running loop from the next frame.
        MonoSingleton<AudioManager>.Instance.AudioEnabled = false;
        Engine.Step();
        Assert.Equal(0, Live<XPBar>().GetComponent<AudioSource>().volume);

        Wait(0.3f);
        // By 0.3 seconds all 30 XP are shown and the loop sound has stopped.
        Assert.Equal("30/100", TextOf("XPText"));
        Assert.False(Live<XPBar>().GetComponent<AudioSource>().isPlaying);

        Live<XPBar>().ShowToolTip(2);
        // The tooltip shows what is left of the level: 100 − 30 = 70. It hides again after about
        // two seconds.
        Assert.Equal("70 XP to the next level", TextOf("ToolTipText"));
        Assert.Equal("XPToolTipReveal", Engine.FindByName("ToolTip").GetComponent<Animator>().currentState);
        Wait(2.1f);
        Assert.Equal("XPToolTipHide", Engine.FindByName("ToolTip").GetComponent<Animator>().currentState);
    }

    [Fact]
    public void TheFillTakesTheXPToGoOverTheXPPerFrameAndNoLongerThanTheMaxWait()
    {
        Boot();
        XP.GiveXP(80);
        // An 80 XP gain reads 78 at 0.78 seconds and reaches 80 by 0.82 seconds.
        Wait(0.78f);
        Assert.Equal("78/100", TextOf("XPText"));
        Wait(0.04f);
        Assert.Equal("80/100", TextOf("XPText"));

        // Lowering the max wait to 0.09 seconds makes a 19 XP gain show in full within 0.12
        // seconds.
        Settings.xpSystemSettings.xpBarMaxWaitTime = 0.09f;
        XP.GiveXP(19);
        Wait(0.12f);
        Assert.Equal("99/100", TextOf("XPText"));
        // The total of 99 stays one short of the 100 that level 1 needs.
        Assert.Equal(1, XP.GetLevel());
    }

    [Fact]
    public void ALevelUpPushesTheRewardAndClosingGrantsTheItemAndFillsTheOverflow()
    {
        Boot();
        // 120 XP at level 1 reaches level 2 and keeps an overflow of 120 − 100 = 20.
        XP.GiveXP(120);
        Wait(1.6f);
        Assert.NotNull(Live<XPRewardScreen>());
        Assert.Equal(2, XP.GetLevel());
        // Five items are left before the reward; taking it drops the count to 4.
        Assert.Equal(5, XP.NumberOfItemsLeftToUnlock());
        // The Later button stays hidden at this level.
        Assert.False(Active("LaterButton"));

        TakeReward(false);
        Assert.Null(Live<XPRewardScreen>());
        Assert.Equal(4, XP.NumberOfItemsLeftToUnlock());
        Assert.True(Logged("prize_awarded xp_level=2"));
        Wait(0.5f);
        // The overflow fills only after the reward closes, out of level 2's 150.
        Assert.Equal("20/150", TextOf("XPText"));
        Assert.Equal(20, XP.GetXP());
        Assert.Equal("2", TextOf("Level"));
    }

    [Fact]
    public void EquippingTheRewardEquipsItAndTheNextGainStillFills()
    {
        Boot();
        XP.GiveXP(100);
        string itemName = TakeReward(true);
        InventoryItemAccessor equipped = MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory("BALL");
        InventoryItemAccessor equippedTable = MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory("TABLE");
        // The reward may be a ball or a table, so its name is checked against the item equipped in
        // either category.
        Assert.Contains(itemName, new[] { Core.Localisation.TextManager.Get(equipped.localisationKey), Core.Localisation.TextManager.Get(equippedTable.localisationKey) });
        Assert.True(Logged("equip=1"));

        // 100 XP levels up with nothing left over, so a new gain of 30 reads 30/150.
        XP.GiveXP(30);
        Wait(0.5f);
        Assert.Equal("30/150", TextOf("XPText"));
    }

    [Fact]
    public void ClosingTheRewardSendsTheItemsNewBadge()
    {
        Boot();
        XP.GiveXP(100);
        TakeReward(false);
        int pending = 0;
        foreach (InventoryItem item in MonoSingleton<Evrario.Market.InventoryItemManager>.Instance.GetInventoryItems())
        {
            // An item has a pending badge exactly when its inventory count is above zero, and only
            // the rewarded item qualifies.
            bool owned = MonoSingleton<MutationHistoryManager>.Instance.GetInventoryCount(item.code) > 0;
            bool badge = MonoSingleton<NotificationRefresher>.Instance.IsPending(new Notification(item.clientID, "inventory"));
            Assert.Equal(owned, badge);
            pending += badge ? 1 : 0;
        }
        Assert.Equal(1, pending);
    }

    [Fact]
    public void TheLaterButtonShowsOnlyPastTheDelayedLevels()
    {
        BootAtLevel(2);
        // 150 XP takes level 2 to level 3 with the Later button hidden; 200 more reach level 4,
        // where it shows.
        XP.GiveXP(150);
        Wait(2.1f);
        Assert.False(Active("LaterButton"));
        TakeReward(false);

        XP.GiveXP(200);
        Wait(2.6f);
        Assert.Equal(4, XP.GetLevel());
        Assert.True(Active("LaterButton"));
    }

    [Fact]
    public void AtTheLevelCapTheBarStaysFull()
    {
        // At level 5 a large gain opens no reward screen, and the bar stays full at 300/300.
        BootAtLevel(5);
        XP.GiveXP(1000);
        Wait(2.5f);
        Assert.Null(Live<XPRewardScreen>());
        Assert.Equal("300/300", TextOf("XPText"));
        Assert.Equal(5, XP.GetLevel());
        Assert.True(XP.HasUserHitLevelCap());
    }

    [Fact]
    public void ARerollSwapsTheItemForAnotherOnAWatchedVideo()
    {
        Boot();
        XP.GiveXP(100);
        Wait(2.1f);
        string first = TextOf("ItemName");
        Assert.True(Active("RerollButton"));
        // A watched video swaps the shown item and hides the reroll button without using up an
        // unlock, so five are still left.
        Live<XPRewardScreen>().OnRerollPressed();
        Assert.NotEqual(first, TextOf("ItemName"));
        Assert.False(Active("RerollButton"));
        Assert.Equal(5, XP.NumberOfItemsLeftToUnlock());
    }

    [Fact]
    public void AnUnwatchedRerollCancelsAndOfflineShowsThePopup()
    {
        Boot();
        XP.GiveXP(100);
        Wait(2.1f);
        string first = TextOf("ItemName");
        // A skipped video keeps the item and still hides the button.
        AdNetwork.s_nextVideoResult = AdsManager.VideoResult.Skipped;
        Live<XPRewardScreen>().OnRerollPressed();
        Assert.Equal(first, TextOf("ItemName"));
        Assert.False(Active("RerollButton"));

        // Offline, the reroll press shows the no-connection popup instead.
        Application.internetReachability = NetworkReachability.NotReachable;
        Live<XPRewardScreen>().OnRerollPressed();
        Assert.NotNull(Live<PopupNoConnection>());
        Assert.Equal(first, TextOf("ItemName"));
    }

    [Fact]
    public void AnInterruptJumpsTheBarAndHoldsItsCallbackThroughALevelUp()
    {
        Boot();
        int calls = 0;
        XP.GiveXP(30);
        // An interrupt jumps the bar straight to 30/100 and runs the callback at once.
        Live<XPBar>().InterruptBar(() => calls++);
        Assert.Equal("30/100", TextOf("XPText"));
        Assert.Equal(1, calls);

        XP.GiveXP(90);
        // When a level-up is pending, passing true holds the callback until the reward is taken.
        Live<XPBar>().InterruptBar(() => calls++, true);
        Assert.Equal(1, calls);
        TakeReward(false);
        Assert.Equal(2, calls);
        Assert.Null(Live<XPRewardScreen>());
        Wait(0.5f);
        // 30 + 90 = 120 passes 100, leaving 20 of level 2's 150.
        Assert.Equal("20/150", TextOf("XPText"));
    }

    [Fact]
    public void TheDoubleXPOfferShowsGlowsAndGivesTheXP()
    {
        Boot();
        GameObject offer = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Widgets/DoubleXPButton"), Live<Canvas>().transform);
        DoubleXPButton button = offer.GetComponent<DoubleXPButton>();
        // An offer of 40 shows the button without the glow; an offer of 60 makes it glow.
        button.Config(40);
        Assert.True(Active("Button"));
        Assert.Equal("XPBarNotGlow", Engine.FindByName("FlashingBar").GetComponent<Animator>().currentState);
        button.Config(60);
        Assert.Equal("XPBarGlow", Engine.FindByName("FlashingBar").GetComponent<Animator>().currentState);

        // Accepting hides the button and gives the configured 60 XP.
        button.OnDoubleXPPressed();
        Assert.False(Active("Button"));
        Assert.Equal(60, XP.GetXP());
        Assert.True(Logged("double_xp_accepted"));

        // After an accepted offer, a new Config leaves the button hidden.
        button.Config(40);
        Assert.False(Active("Button"));
        Application.internetReachability = NetworkReachability.NotReachable;
        // Offline, pressing the button shows the no-connection popup.
        button.OnDoubleXPPressed();
        Assert.NotNull(Live<PopupNoConnection>());
    }

    [Fact]
    public void TheDoubleXPOfferFollowsItsChance()
    {
        Boot();
        // With a zero percent show chance, Config keeps the button hidden.
        Settings.xpSystemSettings.xpDoubleButtonShowPercentage = 0;
        DoubleXPButton button = UnityEngine.Object.Instantiate(Resources.Load<DoubleXPButton>("Prefabs/Widgets/DoubleXPButton"));
        button.Config(10);
        Assert.False(Active("Button"));
    }

    [Fact]
    public void TheBarFollowsItsScreenAndComesOnTop()
    {
        Boot();
        XP.GiveXP(30);
        Wait(0.5f);
        XPBarScreen screen = Live<XPBarScreen>();
        // The bar exists only while its screen is active; turning the screen back on creates it
        // again.
        screen.gameObject.SetActive(false);
        Assert.Null(Live<XPBar>());
        screen.gameObject.SetActive(true);
        Assert.NotNull(Live<XPBar>());
        Animator bar = Engine.FindByName("Bar").GetComponent<Animator>();
        // The restored bar is frozen at speed 0 with its fill at 0.3, matching 30 of 100.
        Assert.Equal(0, bar.speed);
        Assert.Equal(0.3f, bar.normalizedTime, 3);
        screen.HideXPBar(true);
        Assert.Null(Live<XPBar>());
        screen.HideXPBar(false);

        PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        // Showing the bar on top moves it to the canvas's last child, so it is drawn above the
        // popup.
        screen.ShowXPBarOnTop();
        Transform canvas = Live<Canvas>().transform;
        Assert.Equal("XPBar", canvas.GetChild(canvas.childCount - 1).name);
    }

    [Fact]
    public void TheBarIsNotMadeWhenTheXPSystemIsOff()
    {
        // The setting is changed before boot, so the screen is made without a bar.
        Settings.xpSystemSettings.xpSystemOn = false;
        Boot();
        Assert.NotNull(Live<XPBarScreen>());
        Assert.Null(Live<XPBar>());
    }

    [Fact]
    public void ALevelUpKeepsTheOverflowAndIsKeptAcrossRuns()
    {
        // A saved 130 XP at level 1 resolves on load to level 2 with 130 − 100 = 30.
        BootAtLevel(1, 130);
        Assert.Equal(2, XP.GetLevel());
        Assert.Equal(30, XP.GetXP());
        // Reaching 149 falls one short of the 150 that level 2 needs; 30 + 120 reaches it exactly.
        Assert.False(XP.CheckLevelUp(149));
        Assert.True(XP.WillLevelUp(120));

        NewAppRun();
        // The level-up was saved, so the next run reads level 2 with 30 XP without a boot.
        Assert.Equal(2, XP.GetLevel());
        Assert.Equal(30, XP.GetXP());
    }

    [Fact]
    public void ItemsToUnlockAreTheUnownedNonDefaultsAndARerollSkipsTheCurrent()
    {
        Boot();
        // Five unowned non-default items remain; owning three balls leaves the two tables.
        Assert.Equal(5, XP.NumberOfItemsLeftToUnlock());
        foreach (string code in new[] { "BALL_RED", "BALL_GOLD", "BALL_STAR" })
        {
            MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(code, 1);
        }
        Assert.Equal(2, XP.NumberOfItemsLeftToUnlock());
        for (int i = 0; i < 10; i++)
        {
            // With table_blue as the current item, the reroll can only pick table_wood, and ten
            // tries confirm it.
            Assert.Equal("table_wood", XP.CalculateItemToUnlock("table_blue", true).clientID);
        }

        MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction("TABLE_WOOD", 1);
        // With table_wood owned, the reroll finds nothing but table_blue, so it returns null,
        // while a normal pick returns table_blue.
        Assert.Null(XP.CalculateItemToUnlock("table_blue", true));
        Assert.Equal("table_blue", XP.CalculateItemToUnlock(string.Empty).clientID);

        MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction("TABLE_BLUE", 1);
        // With every item owned, the level-up still ends with no reward screen left open.
        XP.GiveXP(100);
        TakeReward(false);
        Assert.Null(Live<XPRewardScreen>());
    }
}
