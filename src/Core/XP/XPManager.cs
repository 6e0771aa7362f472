using System;
using System.Collections.Generic;
using Core.Utils;
using Evrario;
using Evrario.Market;
using EvrarioObjects;

namespace Core.XP
{
    /// <summary>
    /// The player's level (from 1) and the XP inside it, kept across runs. The XP that fills each
    /// level and the level cap come from the game settings.
    /// </summary>
    public class XPManager : MonoSingleton<XPManager>
    {
        private const string SAVE_LEVEL = "xp_level";
        private const string SAVE_XP = "xp_value";

        private int m_level;
        private int m_xp;

        protected override void Init()
        {
            m_level = (int) SaveDataManager.GetLong(SAVE_LEVEL, 1);
            m_xp = (int) SaveDataManager.GetLong(SAVE_XP, 0);
        }

        private GameSettings.XPSystemSettings GetSettings()
        {
            return MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().xpSystemSettings;
        }

        private void Save()
        {
            SaveDataManager.SetLong(SAVE_LEVEL, m_level);
            SaveDataManager.SetLong(SAVE_XP, m_xp);
        }

        public int GetLevel()
        {
            return m_level;
        }

        public int GetXP()
        {
            return m_xp;
        }

        /// <summary>
        /// The XP that fills the current level; past the settings' last entry, that entry.
        /// </summary>
        public int GetNextLevelXPForLevel()
        {
            int[] levelXP = GetSettings().levelXP;
            return levelXP[Math.Min(m_level, levelXP.Length) - 1];
        }

        public bool HasUserHitLevelCap()
        {
            return m_level >= GetSettings().levelCap;
        }

        /// <summary>
        /// Adds the XP and raises XPUpdated; at the level cap the XP stops at a full bar.
        /// </summary>
        public void GiveXP(int xp)
        {
            m_xp += xp;
            if (HasUserHitLevelCap())
            {
                m_xp = Math.Min(m_xp, GetNextLevelXPForLevel());
            }
            Save();
            XPSystemEvents.SendXPUpdated(m_xp);
        }

        public bool WillLevelUp(int xp)
        {
            return m_xp + xp >= GetNextLevelXPForLevel();
        }

        /// <summary>
        /// When the value fills the level below the cap, the level rises and the XP keeps only what
        /// passed the level, then LevelUp is raised.
        /// </summary>
        public bool CheckLevelUp(int value)
        {
            int levelXP = GetNextLevelXPForLevel();
            if (value < levelXP || HasUserHitLevelCap())
            {
                return false;
            }
            m_level++;
            m_xp = Math.Max(0, m_xp - levelXP);
            Save();
            XPSystemEvents.SendLevelUp();
            return true;
        }

        /// <summary>
        /// Puts back the XP past the level that the bar carries over.
        /// </summary>
        public void LeftOverXP(int xp)
        {
            m_xp = xp;
            Save();
        }

        /// <summary>
        /// Raises a level-up that the XP reached while no bar was shown.
        /// </summary>
        public void CheckLevelUpSinceReturning()
        {
            CheckLevelUp(m_xp);
        }

        public void SetXPToLevelCap()
        {
            m_xp = GetNextLevelXPForLevel();
            Save();
        }

        public int NumberOfItemsLeftToUnlock()
        {
            return GetItemsLeftToUnlock().Count;
        }

        /// <summary>
        /// A random item that the player neither owns nor has by default; on a reroll, not the
        /// current one. Null when none is left.
        /// </summary>
        public InventoryItem CalculateItemToUnlock(string currentClientID, bool reroll = false)
        {
            List<InventoryItem> items = GetItemsLeftToUnlock();
            if (reroll)
            {
                items.RemoveAll(item => item.clientID == currentClientID);
            }
            return items.Count == 0 ? null : items[UnityEngine.Random.Range(0, items.Count)];
        }

        private List<InventoryItem> GetItemsLeftToUnlock()
        {
            return MonoSingleton<InventoryItemManager>.Instance.GetInventoryItems().FindAll(item =>
            {
                InventoryItemAccessor info = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item);
                return info != null && !info.isDefault && MonoSingleton<MutationHistoryManager>.Instance.GetInventoryCount(item.code) <= 0;
            });
        }
    }
}
