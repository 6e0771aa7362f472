using System;
using System.Collections.Generic;
using Core.Audio;
using Core.Savers;
using Core.Utils;
using Evrario.Kounter;
using Evrario.Market;
using Evrario.Utils;
using EvrarioObjects;
using UnityEngine;

/// <summary>
/// Inventory item theme manager handles all Inventory Items And Categories in the game
/// It loads and save the inventory data with what is equipped and what is not equipped.
/// </summary>
public class InventoryItemThemeManager : MonoSingleton<InventoryItemThemeManager>
{
    /// <summary>
    /// Serialized field of available accessors which will show up as a collection
    /// </summary>
    [SerializeField] private List<InventoryItemAccessor> m_itemsList;

    /// <summary>
    /// Dictionary which displays all items in the list, this will be mostly static.
    /// </summary>
    private Dictionary<string, InventoryItemAccessor> m_itemsDict;

    /// <summary>
    /// This is the main Save data which will be loaded from the save manager
    /// </summary>
    private ThemeSaveData m_saveData;
    
    #region Unity Calls
    protected override void Start()
    {
        base.Start();
        // The manager subscribes in Start and unsubscribes in OnDestroy, so the two stay paired.
        EvrarioEvents.GameSettingsUpdated += HandleRecievedGameSettings;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        EvrarioEvents.GameSettingsUpdated -= HandleRecievedGameSettings;
    }
    #endregion

    protected override void Init()
    {
        // The dictionary must exist before any lookup.
        CreateDictionary();

        // m_saveData must be created before Load, because FromJsonOverwrite fills an existing
        // object.
        m_saveData = new ThemeSaveData();
        Load();
        // This runs once at init so that a disabled XP system clears saved equips even before any
        // settings update arrives.
        HandleRecievedGameSettings();
    }

    private void HandleRecievedGameSettings()
    {
        GameSettings gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.XPSystemSettings xpSettings = gameSettings.xpSystemSettings;
        if (!xpSettings.xpSystemOn)
        {
            // With the XP system off, every equipped choice is removed and the removal is saved.
            MonoSingleton<InventoryItemThemeManager>.Instance.DeleteSaveData();
        }
    }

    /// <summary>
    /// This create the dictionary from the List
    /// </summary>
    private void CreateDictionary()
    {
        m_itemsDict = new Dictionary<string, InventoryItemAccessor>(m_itemsList.Count);
        for (int i = 0; i < m_itemsList.Count; ++i)
        {
            // Dictionary.Add throws on a duplicate clientID, so each accessor in the list needs a
            // unique ID.
            m_itemsDict.Add(m_itemsList[i].clientID, m_itemsList[i]);
        }
    }

    /// <summary>
    /// Gets the itemInformation based of a InventoryItem object
    /// </summary>
    /// <param name="item">the InventoryItem object</param>
    /// <returns>The Inventory Item Accessor</returns>
    public InventoryItemAccessor GetItemInformation(InventoryItem item)
    {
        if (m_itemsDict.ContainsKey(item.clientID))
        {
            return m_itemsDict[item.clientID];
        }

        return null;
    }

    /// <summary>
    /// Gets the itemInformation based of a ID string
    /// </summary>
    /// <param name="clientID">ID of a Inventory item</param>
    public InventoryItemAccessor GetItemInformation(string clientID)
    {
        if (m_itemsDict.ContainsKey(clientID))
        {
            return m_itemsDict[clientID];
        }

        return null;
    }
    
    /// <summary>
    /// Gets all accessors of a specific category 
    /// </summary>
    /// <param name="category">Category name to refer to</param>
    /// <returns>Returns a List of all Inventory Item Accessors of the specified category</returns>
    public List<InventoryItemAccessor> GetAllAccessorsOfCategory(string category)
    {
        List<InventoryItemAccessor> accessors = new List<InventoryItemAccessor>();
        for (int i = 0; i < m_itemsList.Count; ++i)
        {
            if (m_itemsList[i].category == category)
            {
                accessors.Add(m_itemsList[i]);
            }
        }

        return accessors;
    }
    
    /// <summary>
    /// Gets all accessors
    /// </summary>
    /// <returns>Returns all Inventroy Item Accessors</returns>
    public List<InventoryItemAccessor> GetAllAccessors()
    {
        // This returns the live serialized list, not a copy, so callers that modify it change the
        // manager's data.
        return m_itemsList;
    }

    /// <summary>
    /// Gets the default Inventory Item of a particular category
    /// </summary>
    /// <param name="category">Category name to refer to</param>
    /// <returns>Returns the default accessor for a particular category</returns>
    public InventoryItemAccessor GetDefaultAccessorsOfCategory(string category)
    {
        for (int i = 0; i < m_itemsList.Count; ++i)
        {
            // The first default in list order wins if a category has more than one.
            if (m_itemsList[i].category == category && m_itemsList[i].isDefault)
            {
                return m_itemsList[i];
            }
        }

        return null;
    }
  
    /// <summary>
    /// Checks if a particular inventory item is currently equipped
    /// </summary>
    public bool IsItemEquipped(InventoryItem item)
    {
        // A match is made by item ID only, in any category.
        if (m_saveData.m_currentTheme != null)
        {
            for (int i = 0; i < m_saveData.m_currentTheme.Count; ++i)
            {
                if (m_saveData.m_currentTheme[i].itemID == item.clientID)
                {
                    return true;
                }
            }
        }
        Core.Debugging.Debugger.Log("There is no saved Data.");
        return false;
    }

    public bool IsDataForCategory(InventoryItem item)
    {
        // Save entries are keyed by category code, not by categoryID, so each lookup maps the ID
        // through InventoryItemManager first.
        string catagoryname = MonoSingleton<InventoryItemManager>.Instance.GetCategoryCode(item.categoryID);
        if (m_saveData.m_currentTheme != null)
        {
            for (int i = 0; i < m_saveData.m_currentTheme.Count; ++i)
            {
                if (m_saveData.m_currentTheme[i].catagory == catagoryname)
                {
                    return true;
                }
            }
        }
        Core.Debugging.Debugger.Log("No Theme Data.");
        return false;
    }

    public InventoryItemAccessor GetCurrentlyEquippeditemFromCatagory(string categoryCode)
    {
        InventoryItemAccessor itemToReturn = null;
        if (m_saveData.m_currentTheme != null)
        {
            for (int i = 0; i < m_saveData.m_currentTheme.Count; ++i)
            {
                // There is no break, so with duplicate category entries the last one wins.
                if (m_saveData.m_currentTheme[i].catagory == categoryCode)
                {
                    string clientID = m_saveData.m_currentTheme[i].itemID;
                    itemToReturn = GetItemInformation(clientID);
                }
            }
        }

        if (itemToReturn != null)
        {
            Core.Debugging.Debugger.Log("Currently Equipped Item: " + itemToReturn);
        }
        else
        {
            // When nothing is saved, or the saved ID is no longer in the list, the category's
            // default accessor is returned, which may be null.
            itemToReturn = GetDefaultAccessorsOfCategory(categoryCode);
        }
        return itemToReturn;
    }

    /// <summary>
    /// Checks if a particular catagory exits to avoid making one.
    /// </summary>
    public bool DoesCatagoryExist(string catagory)
    {
        if (m_saveData.m_currentTheme != null)
        {
            for (int i = 0; i < m_saveData.m_currentTheme.Count; ++i)
            {
                if (m_saveData.m_currentTheme[i].catagory == catagory)
                {
                    return true;
                }
            }
        }
        Core.Debugging.Debugger.Log("Catagory: " + catagory + " does not exist");
        return false;
    }
    
    /// <summary>
    /// This will equip a particular inventory item. This will replace the previously equipped item
    /// </summary>
    /// <param name="item">Inventory Item which will be equipped</param>
    public void EquipItem(InventoryItem item)
    {
        string clientID     = item.clientID;
        string categoryType = MonoSingleton<InventoryItemManager>.Instance.GetCategoryCode(item.categoryID);
        // At most one entry per category is kept; an existing entry is overwritten and a new one
        // is added only when none matched.
        if (m_saveData.m_currentTheme != null)
        {
            bool didChange = false;
            for (int i = 0; i < m_saveData.m_currentTheme.Count; ++i)
            {
                if (m_saveData.m_currentTheme[i].catagory == categoryType)
                {
                    didChange = true;
                    m_saveData.m_currentTheme[i].itemID    = clientID;
                }
            }
            if (!didChange)
            {
                m_saveData.m_currentTheme.Add(CreateNewTheme(categoryType, clientID));
            }
        }
        else
        {
            // A null list means nothing has been saved yet or the data was deleted, so it is
            // created on the first equip.
            m_saveData.m_currentTheme = new List<ThemeObject>();
            m_saveData.m_currentTheme.Add(CreateNewTheme(categoryType, clientID));
        }
        Core.Debugging.Debugger.Log("Equipping: " + item.categoryID +"  :  "+ item.clientID);
        // Every equip is written to storage immediately.
        Save();
    }

    /// <summary>
    /// Creates a new theme based of a catagory and itemname 
    /// </summary>
    private ThemeObject CreateNewTheme(string catagoryName, string itemName)
    {
        return new ThemeObject()
        {
            catagory = catagoryName,
            itemID   = itemName
        };
    }

    /// <summary>
    /// Deletes saved current equipped Items
    /// </summary>
    public void DeleteSaveData()
    {
        // The list is set to null rather than emptied, so IsDataForCategory is false and the
        // defaults show as equipped again.
        m_saveData.m_currentTheme = null;
        Save();
    }
    
    /// <summary>
    /// Save call
    /// </summary>
    private void Save()
    {
        string itemString = JsonUtility.ToJson(m_saveData);
        SaveDataManager.SetString("theme_save_data", itemString);
        Core.Debugging.Debugger.Log("Saved theme data: "+itemString);
    }

    /// <summary>
    /// Load call
    /// </summary>
    private void Load()
    {
        string json = SaveDataManager.GetString("theme_save_data", string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            // The JSON overwrites into the existing instance rather than creating a new one.
            JsonUtility.FromJsonOverwrite(json, m_saveData);
            Core.Debugging.Debugger.Log("Loaded data: "+json);
        }
        else
        {
            // No stored string gives a null list, which is the same state as deleted data.
            m_saveData.m_currentTheme = null;
            Core.Debugging.Debugger.Log("No Theme Save Data.");
        }
    }
    
    /// <summary>
    /// Class Which holds the main sve data of a Theme
    /// </summary>
    [Serializable]
    public class ThemeSaveData
    {
        public List<ThemeObject> m_currentTheme = null;
    }
    
    /// <summary>
    /// Each theme holds a single catagory and its equipped item
    /// </summary>
    [Serializable]
    public class ThemeObject
    {
        public string catagory;
        public string itemID;
    }
}
