/*
 * Saves level 3 with 40 XP, boots, and expects the start screen to show that progress as 40 of the
 * 200 this level needs, the theme manager to be live, the banner to be logged and the rating
 * settings file to be written by the first run.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void TheBootShowsTheStartScreenWithTheKeptXPAndCountsTheSession()
    {
        Core.Utils.SaveDataManager.SetLong("xp_level", 3);
        Core.Utils.SaveDataManager.SetLong("xp_value", 40);
        Boot();
        string screen = Engine.PrintScreen();
        Assert.Contains("StartScreen {XPBarScreen}", screen);
        Assert.Contains("Level \"3\"", screen);
        Assert.Contains("XPText \"40/200\"", screen);
        Assert.NotNull(Live<InventoryItemThemeManager>());
        Assert.True(Logged("Ad network: banner shows"));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "rate_app_settings.txt")));
    }
}
