/*
 * Loads the item catalogue once from a JSON file under Resources when the singleton starts, then
 * answers lookups from that cached copy: all items, a category's code by id, and an item's rarity
 * through its rarityID.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using EvrarioObjects;
using UnityEngine;

namespace Evrario.Market
{
    /// <summary>
    /// The item catalogue: items, their categories and rarities, from the catalogue file.
    /// </summary>
    public class InventoryItemManager : MonoSingleton<InventoryItemManager>
    {
        private const string CATALOGUE_PATH = "Settings/ItemCatalogue";

        [Serializable]
        private class Catalogue
        {
            public List<InventoryItem> items;
            public List<Category> categories;
            public List<ItemRarity> rarities;
        }

        [Serializable]
        private class Category
        {
            public string id;
            public string code;
        }

        private Catalogue m_catalogue;

        protected override void Init()
        {
            // Parsed once; every later call reads this cached copy.
            m_catalogue = JsonUtility.FromJson<Catalogue>(Resources.Load<TextAsset>(CATALOGUE_PATH).text);
        }

        public List<InventoryItem> GetInventoryItems()
        {
            // The catalogue's own list is returned, so callers that change it change the
            // catalogue.
            return m_catalogue.items;
        }

        public string GetCategoryCode(string categoryID)
        {
            Category category = m_catalogue.categories.Find(c => c.id == categoryID);
            // List.Find returns the first match, so with duplicate ids the first category wins; no
            // match gives null.
            return category != null ? category.code : null;
        }

        public ItemRarity GetInventoryItemRarietyWithClientID(string clientID)
        {
            InventoryItem item = m_catalogue.items.Find(i => i.clientID == clientID);
            // Two lookups, item by clientID and then rarity by rarityID; null when either one is
            // missing.
            return item != null ? m_catalogue.rarities.Find(r => r.id == item.rarityID) : null;
        }
    }
}
