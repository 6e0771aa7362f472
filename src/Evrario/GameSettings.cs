/*
 * Plain serializable data as the settings and catalogue files hold it; the game reads these fields
 * instead of hard-coding tuning values.
 */
using System;
using System.Collections.Generic;

namespace EvrarioObjects
{
    /// <summary>
    /// The game settings, as the settings file holds them.
    /// </summary>
    [Serializable]
    public class GameSettings
    {
        public XPSystemSettings xpSystemSettings;
        public RatingsSettings ratingsSettings;
        public CrossPromotionSettings crossPromotionSettings;
        public Links links;

        [Serializable]
        public class XPSystemSettings
        {
            public bool xpSystemOn;
            /// <summary>
            /// The XP that fills each level, from level 1.
            /// </summary>
            public int[] levelXP;
            public int levelCap;
            public float xpBarValueToGivePerFrame;
            public float xpBarMaxWaitTime;
            public int delayLaterButtonForXLevels;
            public int xpDoubleButtonShowPercentage;
        }

        [Serializable]
        public class RatingsSettings
        {
            public int ratingSessionsSinceUpdate;
            public int ratingsessionsSinceNotNow;
            public int ratingTimesHighScoreBeaten;
            public int ratingChallenges;
            public int ratingReviewThreshold;
        }

        [Serializable]
        public class CrossPromotionSettings
        {
            public bool noAdsGivesBootAds;
            public string interstitialLocation;
            public string bootLocation;
            public string bannerLocation;
            /// <summary>
            /// Each entry becomes one CrossPromotionLocation keyed by its name; with duplicate
            /// names the later entry replaces the earlier one.
            /// </summary>
            public List<CrossPromotionLocationSettings> locations;
        }

        /// <summary>
        /// A location's params: enabled, bootsBetween, timeBefore (ms), adsBetween, coolDown (ms).
        /// </summary>
        [Serializable]
        public class CrossPromotionLocationSettings
        {
            /// <summary>
            /// Also forms the save keys of the location's counters, so renaming a location starts
            /// its counters over.
            /// </summary>
            public string name;
            /// <summary>
            /// A missing key reads as 0, so a location without "enabled" never shows.
            /// </summary>
            public Dictionary<string, int> parameters;
            /// <summary>
            /// Null reads as an empty list; a location needs at least one video to show.
            /// </summary>
            public List<CrossPromotionVideo> videos;
        }

        [Serializable]
        public class CrossPromotionVideo
        {
            public string name;
            public string analyticsName;
            public string url;
            public string storeLink;
        }

        [Serializable]
        public class Links
        {
            public string appstoreURL;
            public string appstoreAndroidURL;
            public string appstoreIOSURL;
        }
    }

    [Serializable]
    public class InventoryItem
    {
        /// <summary>
        /// Names the item's cell in the inventory list and finds the item's rarity.
        /// </summary>
        public string clientID;
        /// <summary>
        /// Groups items into rows and matches a catalogue category's id.
        /// </summary>
        public string categoryID;
        public string code;
        /// <summary>
        /// Matches an ItemRarity's id.
        /// </summary>
        public string rarityID;
    }

    [Serializable]
    public class ItemRarity
    {
        public string id;
        /// <summary>
        /// The rarity's text key.
        /// </summary>
        public string name;
    }
}
