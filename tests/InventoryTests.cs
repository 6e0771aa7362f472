/*
 * Drives the inventory themes: which item is equipped in each category, how the list screen's
 * cells show ownership and react to presses, notification badges on cells, and input forwarding to
 * scroll views. Items are granted by upper-case codes through the mutation history, while cells
 * and lookups use lower-case client IDs. Cell checks need the list screen pushed and one frame
 * stepped before the cells exist.
 */
using Core.Notifications;
using Core.Utils;
using Evrario;
using Evrario.Market;
using Evrario.Utils;
using EvrarioObjects;
using UI;
using UnityEngine;
using Xunit;

public class InventoryTests : GameTest
{
    private static InventoryItemThemeManager Themes
    {
        get { return MonoSingleton<InventoryItemThemeManager>.Instance; }
    }

    private static InventoryItem Item(string clientID)
    {
        // List.Find gives null when no item has this client ID, so a misspelt ID shows up later as
        // a null argument.
        return MonoSingleton<InventoryItemManager>.Instance.GetInventoryItems().Find(i => i.clientID == clientID);
    }

    private static InventoryItemCellBase.CellState State(string clientID)
    {
        // Reads the state from the scene object named after the client ID, which exists only while
        // the list screen is open.
        return Engine.FindByName(clientID).GetComponent<InventoryItemCell>().GetState();
    }

    [Fact]
    public void EquippedItemsAreKeptAcrossARestart()
    {
        Boot();
        // With nothing equipped yet, each category reports its default item.
        Assert.Equal("ball_default", Themes.GetCurrentlyEquippeditemFromCatagory("BALL").clientID);
        Themes.EquipItem(Item("ball_red"));
        Themes.EquipItem(Item("table_wood"));

        // Only the data folder survives this restart, so the equips below are read back from saved
        // data.
        NewAppRun();
        Boot();
        Assert.Equal("ball_red", Themes.GetCurrentlyEquippeditemFromCatagory("BALL").clientID);
        Assert.Equal("table_wood", Themes.GetCurrentlyEquippeditemFromCatagory("TABLE").clientID);
    }

    [Fact]
    public void CellsShowOwnershipAndAPressEquipsAnUnlockedItem()
    {
        Boot();
        // Owning ball_red makes its cell UNLOCKED; ball_gold stays LOCKED because it was never
        // granted.
        MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction("BALL_RED", 1);
        MonoSingleton<ScreenManager>.Instance.PushScreen(Resources.Load<UI.Screen>("Prefabs/Screens/InventoryListScreen"));
        Engine.Step();
        Assert.Equal(InventoryItemCellBase.CellState.EQUIPPED, State("ball_default"));
        Assert.Equal(InventoryItemCellBase.CellState.UNLOCKED, State("ball_red"));
        Assert.Equal(InventoryItemCellBase.CellState.LOCKED, State("ball_gold"));

        // A press on a locked cell changes neither the cell nor the equipped ball.
        Engine.FindByName("ball_gold").GetComponent<InventoryItemCell>().OnCellPressed();
        Assert.Equal(InventoryItemCellBase.CellState.LOCKED, State("ball_gold"));
        Assert.Equal("ball_default", Themes.GetCurrentlyEquippeditemFromCatagory("BALL").clientID);

        Engine.FindByName("ball_red").GetComponent<InventoryItemCell>().OnCellPressed();
        Assert.Equal(InventoryItemCellBase.CellState.EQUIPPED, State("ball_red"));
        Assert.Equal(InventoryItemCellBase.CellState.UNLOCKED, State("ball_default"));
        // Equipping a ball leaves the table category on its default.
        Assert.Equal(InventoryItemCellBase.CellState.EQUIPPED, State("table_default"));
        // The equipped cell's fifth child turns on once the press has equipped it.
        Assert.True(Engine.FindByName("ball_red").transform.GetChild(4).gameObject.activeSelf);
    }

    [Fact]
    public void OneItemIsEquippedPerCategory()
    {
        Boot();
        Themes.EquipItem(Item("ball_red"));
        Themes.EquipItem(Item("ball_gold"));
        Assert.False(Themes.IsItemEquipped(Item("ball_red")));
        Assert.True(Themes.IsItemEquipped(Item("ball_gold")));
        // A category counts as existing only after something was equipped in it; TABLE was never
        // touched here.
        Assert.True(Themes.DoesCatagoryExist("BALL"));
        Assert.False(Themes.DoesCatagoryExist("TABLE"));
        // TABLE has three accessors, with table_default as its default.
        Assert.Equal(3, Themes.GetAllAccessorsOfCategory("TABLE").Count);
        Assert.Equal("table_default", Themes.GetDefaultAccessorsOfCategory("TABLE").clientID);
    }

    [Fact]
    public void EquipsAreClearedWhenTheXPSystemIsOff()
    {
        Boot();
        Themes.EquipItem(Item("ball_red"));
        Settings.xpSystemSettings.xpSystemOn = false;
        // Turning the XP system off and raising the settings event clears saved equips, so BALL
        // falls back to ball_default.
        EvrarioEvents.SendGameSettingsUpdated();
        Assert.False(Themes.IsDataForCategory(Item("ball_red")));
        Assert.Equal("ball_default", Themes.GetCurrentlyEquippeditemFromCatagory("BALL").clientID);
    }

    [Fact]
    public void ABadgeShowsWhileItsNotificationIsPending()
    {
        Boot();
        MonoSingleton<NotificationRefresher>.Instance.SendLocalNotification("ball_red", "inventory");
        MonoSingleton<ScreenManager>.Instance.PushScreen(Resources.Load<UI.Screen>("Prefabs/Screens/InventoryListScreen"));
        Engine.Step();
        // Only the cell whose notification is pending has its badge child turned on.
        Assert.True(Engine.FindByName("ball_red").GetComponentInChildren<NotificationWidget>().transform.GetChild(0).gameObject.activeSelf);
        Assert.False(Engine.FindByName("ball_gold").GetComponentInChildren<NotificationWidget>().transform.GetChild(0).gameObject.activeSelf);

        NotificationWidget widget = Engine.FindByName("ball_red").GetComponentInChildren<NotificationWidget>();
        Notification[] notifications = { new Notification("ball_red", "inventory") };
        widget.Configure(notifications, true);
        // Configuring again with false hides the badge that the true call showed.
        widget.Configure(notifications, false);
        Assert.False(widget.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void DragsAndScrollsOnACellReachBothScrollViews()
    {
        Boot();
        MonoSingleton<ScreenManager>.Instance.PushScreen(Resources.Load<UI.Screen>("Prefabs/Screens/InventoryListScreen"));
        Engine.Step();
        InventoryItemCell cell = Engine.FindByName("table_blue").GetComponent<InventoryItemCell>();
        // Null event data is accepted, and the logs show each event reaching both the cell's
        // category scroll view and the outer one.
        cell.OnBeginDrag(null);
        cell.OnScroll(null);
        Assert.True(Logged("ScrollRect cat_table OnBeginDrag") && Logged("ScrollRect Scroll OnBeginDrag"));
        Assert.True(Logged("ScrollRect cat_table OnScroll") && Logged("ScrollRect Scroll OnScroll"));
    }
}
