/*
 * Checks the shared pieces the game is built on: popups opened and closed on the canvas, screens
 * pushed over the start screen and popped, saved values read back from disk after a restart, and
 * text lookup by key. Each test that needs the scene boots first; the save and text tests run
 * without a boot.
 */
using Core.Localisation;
using Core.Utils;
using UI;
using UnityEngine;
using Xunit;

public class FrameworkTests : GameTest
{
    [Fact]
    public void PopupShowsOnTheCanvasAndCloses()
    {
        Boot();
        PopupNoConnection popup = PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        Assert.True(PopupBase.IsTherePopupActive());
        Assert.Contains("No internet connection", Engine.PrintScreen());

        popup.OnOkPressed();
        Assert.False(PopupBase.IsTherePopupActive());
        // A closed popup is only destroyed once a frame has run, so the reference compares equal
        // to null after this step and not before.
        Engine.Step();
        Assert.True(popup == null);
        Assert.DoesNotContain("PopUpNoConnection", Engine.PrintScreen());
    }

    [Fact]
    public void ScreenIsPushedOverTheCurrentAndPopped()
    {
        Boot();
        UI.Screen list = MonoSingleton<ScreenManager>.Instance.PushScreen(Resources.Load<UI.Screen>("Prefabs/Screens/InventoryListScreen"));
        Engine.Step();
        Assert.Contains("InventoryListScreen", Engine.PrintScreen());
        Assert.Contains("StartScreen", Engine.PrintScreen());

        MonoSingleton<ScreenManager>.Instance.PopScreen();
        // Popping destroys the pushed screen on the next frame and leaves the start screen
        // underneath.
        Engine.Step();
        Assert.True(list == null);
        Assert.Contains("StartScreen", Engine.PrintScreen());
    }

    [Fact]
    public void SavedValuesAreReadBackAfterARestart()
    {
        SaveDataManager.SetString("name", "value");
        SaveDataManager.SetLong("count", 42);
        // A new run clears the scene but keeps the data folder, so both values below have to come
        // back from disk.
        NewAppRun();
        Assert.Equal("value", SaveDataManager.GetString("name", null));
        Assert.Equal(42, SaveDataManager.GetLong("count", 0));
        // A key that was never written gives back the default passed in.
        Assert.Equal(7, SaveDataManager.GetLong("missing", 7));
    }

    [Fact]
    public void TextsAreLookedUpAndAnUnknownKeyGivesTheKey()
    {
        Assert.Equal("Pocket Meta", TextManager.Get("Generic.GameName"));
        Assert.Equal("No.Such.Key", TextManager.Get("No.Such.Key"));
    }
}
