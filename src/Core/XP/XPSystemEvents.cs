using System;

namespace Core.XP
{
    public static class XPSystemEvents
    {
        /// <summary>
        /// The XP inside the level, after a gain.
        /// </summary>
        public static event Action<int> XPUpdated;
        public static event Action LevelUp;
        /// <summary>
        /// Whether the doubled XP on offer would level up.
        /// </summary>
        public static event Action<bool> DoubleXPLevelUp;

        public static void SendXPUpdated(int xp)
        {
            XPUpdated?.Invoke(xp);
        }

        public static void SendLevelUp()
        {
            LevelUp?.Invoke();
        }

        public static void SendDoubleXPLevelUp(bool willLevelUp)
        {
            DoubleXPLevelUp?.Invoke(willLevelUp);
        }
    }
}
