/*
 * Static events for screen changes, raised through the matching Send methods; each Send calls the
 * current subscribers in order and does nothing when none are attached.
 */
using System;

/// <summary>
/// Events of the game's screens.
/// </summary>
public static class UIEvents
{
    public static event Action XPRewardOpened;
    public static event Action XPRewardClosed;
    public static event Action ItemEquipped;

    public static void SendXPRewardOpened()
    {
        XPRewardOpened?.Invoke();
    }

    public static void SendXPRewardClosed()
    {
        XPRewardClosed?.Invoke();
    }

    public static void SendItemEquipped()
    {
        ItemEquipped?.Invoke();
    }
}
