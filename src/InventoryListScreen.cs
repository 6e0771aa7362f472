/*
 * Builds the inventory screen at Start by grouping the catalogue's items by category, making one
 * row per category and one cell per item, and keeps every cell so that an ItemEquipped event
 * refreshes them all.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using Evrario.Market;
using EvrarioObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The inventory: a vertical list of category rows, each a horizontal list of item cells named
/// after their item. Every cell refreshes when an item is equipped.
/// </summary>
public class InventoryListScreen : UI.Screen
{
    [SerializeField] private ScrollRect m_scroll;
    [SerializeField] private ScrollRect m_rowPrefab;
    [SerializeField] private InventoryItemCell m_cellPrefab;

    /// <summary>
    /// Holds the cells of every row, so a refresh reaches all of them.
    /// </summary>
    private readonly List<InventoryItemCell> m_cells = new List<InventoryItemCell>();

    #region Unity Calls
    protected override void Start()
    {
        base.Start();
        // Unsubscribed in OnDestroy so that events stop reaching a destroyed screen.
        UIEvents.ItemEquipped += RefreshCells;
        // GroupBy keeps the order in which categories and their items first appear in the
        // catalogue.
        foreach (IGrouping<string, InventoryItem> category in MonoSingleton<InventoryItemManager>.Instance.GetInventoryItems().GroupBy(item => item.categoryID))
        {
            ScrollRect row = Instantiate(m_rowPrefab, m_scroll.content);
            // A row is named after its categoryID.
            row.name = category.Key;
            foreach (InventoryItem item in category)
            {
                InventoryItemCell cell = Instantiate(m_cellPrefab, row.content);
                cell.name = item.clientID;
                cell.Config(item, m_scroll, row);
                m_cells.Add(cell);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UIEvents.ItemEquipped -= RefreshCells;
    }
    #endregion

    private void RefreshCells()
    {
        foreach (InventoryItemCell cell in m_cells)
        {
            cell.Refresh();
        }
    }
}
