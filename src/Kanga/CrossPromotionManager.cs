/*
 * Sets up one CrossPromotionLocation per settings entry when the singleton starts: the first-run
 * time is stored once and shared, and every start counts one boot on each location. Each location
 * keeps its boot and ad counters in save data under keys built from its name, and offers one check
 * per rule: enabled with videos, enough boots, enough time since the first run, enough ads since
 * the last show. RegisterShow zeroes both counters, and IncreaseAdsBetweenCounter adds one to the
 * ad counter; each change is saved right away.
 */
using System.Collections.Generic;
using Core.Utils;
using Evrario;
using EvrarioObjects;

namespace Kanga
{
    /// <summary>
    /// One CrossPromotionLocation per location in the settings; each counts this run's boot.
    /// </summary>
    public class CrossPromotionManager : MonoSingleton<CrossPromotionManager>
    {
        private const string SAVE_FIRST_RUN = "cross_promotion_first_run";

        private readonly Dictionary<string, CrossPromotionLocation> m_locations = new Dictionary<string, CrossPromotionLocation>();

        protected override void Init()
        {
            // 0 means nothing is stored, so only the first run records the current time and later
            // runs keep it.
            if (SaveDataManager.GetLong(SAVE_FIRST_RUN, 0) == 0)
            {
                SaveDataManager.SetLong(SAVE_FIRST_RUN, Date.GetEpochTime());
            }
            // Read back so that both branches use the stored value.
            long firstRunTime = SaveDataManager.GetLong(SAVE_FIRST_RUN, 0);
            foreach (GameSettings.CrossPromotionLocationSettings settings in MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().crossPromotionSettings.locations)
            {
                CrossPromotionLocation location = new CrossPromotionLocation(settings, firstRunTime);
                // Every start counts one boot for each location.
                location.CountBoot();
                m_locations[settings.name] = location;
            }
        }

        /// <summary>
        /// Null when the settings have no such location.
        /// </summary>
        public CrossPromotionLocation GetLocationSettings(string location)
        {
            CrossPromotionLocation settings = null;
            if (location != null)
            {
                // A null name returns null without a lookup, since a dictionary throws on a null
                // key.
                m_locations.TryGetValue(location, out settings);
            }
            return settings;
        }

        public bool CanShowCrossPromotionAtLocation(string location)
        {
            // Only checks that the location exists, not its CanShow rules.
            return GetLocationSettings(location) != null;
        }
    }

    /// <summary>
    /// A location's settings and its counters since its last show, kept across runs.
    /// </summary>
    public class CrossPromotionLocation
    {
        private readonly GameSettings.CrossPromotionLocationSettings m_settings;
        private readonly long m_firstRunTime;
        private long m_bootsSinceShow;
        private long m_adsSinceShow;

        public CrossPromotionLocation(GameSettings.CrossPromotionLocationSettings settings, long firstRunTime)
        {
            m_settings = settings;
            m_firstRunTime = firstRunTime;
            // Counters resume from save data and start at 0 when absent.
            m_bootsSinceShow = SaveDataManager.GetLong(SaveKey("boots"), 0);
            m_adsSinceShow = SaveDataManager.GetLong(SaveKey("ads"), 0);
        }

        public string Name
        {
            get { return m_settings.name; }
        }

        public List<GameSettings.CrossPromotionVideo> Videos
        {
            // A new empty list on each call when the settings have none.
            get { return m_settings.videos ?? new List<GameSettings.CrossPromotionVideo>(); }
        }

        public int GetIntParam(string name)
        {
            int value = 0;
            if (m_settings.parameters != null)
            {
                // TryGetValue leaves 0 when the key is missing.
                m_settings.parameters.TryGetValue(name, out value);
            }
            return value;
        }

        public bool CanShow()
        {
            return GetIntParam("enabled") != 0 && Videos.Count > 0;
        }

        public bool CanShow_BootsBetween()
        {
            // With bootsBetween at 3, the counter is 0 after a show, and the third later boot
            // makes this true.
            return m_bootsSinceShow >= GetIntParam("bootsBetween");
        }

        /// <summary>
        /// timeBefore is in milliseconds since the first run.
        /// </summary>
        public bool CanShow_TimeBefore()
        {
            // The milliseconds are divided in integers: a timeBefore of 90000 needs 90 seconds
            // since the first run, and 1500 needs 1.
            return Date.GetEpochTime() - m_firstRunTime >= GetIntParam("timeBefore") / 1000;
        }

        public bool CanShow_AdsBetween()
        {
            return m_adsSinceShow >= GetIntParam("adsBetween");
        }

        public void IncreaseAdsBetweenCounter()
        {
            m_adsSinceShow++;
            // Each change is saved at once, so counts survive a run that ends before the next
            // show.
            Save();
        }

        public void CountBoot()
        {
            m_bootsSinceShow++;
            Save();
        }

        /// <summary>
        /// A show starts both counters over.
        /// </summary>
        public void RegisterShow()
        {
            m_bootsSinceShow = 0;
            m_adsSinceShow = 0;
            Save();
        }

        private string SaveKey(string counter)
        {
            // A location named "boot" uses "cross_promotion_boot_boots" and
            // "cross_promotion_boot_ads".
            return "cross_promotion_" + m_settings.name + "_" + counter;
        }

        private void Save()
        {
            SaveDataManager.SetLong(SaveKey("boots"), m_bootsSinceShow);
            SaveDataManager.SetLong(SaveKey("ads"), m_adsSinceShow);
        }
    }
}
