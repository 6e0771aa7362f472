using EvrarioObjects;
using UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class Is a cell for a Inventroy List, It handles the info from the Inventory
/// Item and sets the State of the Inventory Item cell. States 
/// Such as LOCKED UNLOCKED EQUIPPED
/// </summary>
public class InventoryItemCell : InventoryItemCellBase, IDragHandler, IBeginDragHandler, IEndDragHandler, IScrollHandler
{
	private UnityEngine.UI.ScrollRect m_parentScroll;
	private UnityEngine.UI.ScrollRect m_grandparentScroll;

	/// <summary>
	/// Both scroll views are stored before the base Config, and the drag handlers below use them
	/// without null checks.
	/// </summary>
	public void Config (EvrarioObjects.InventoryItem item, UnityEngine.UI.ScrollRect grandparent, UnityEngine.UI.ScrollRect parent)
	{
		m_parentScroll = parent;
		m_grandparentScroll = grandparent;
		Config(item);
	}

    /// <summary>
    /// Drag and scroll events are forwarded to both enclosing ScrollRects, so dragging on a cell
    /// still scrolls the lists around it.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        m_parentScroll.OnBeginDrag(eventData);
        m_grandparentScroll.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        m_parentScroll.OnDrag(eventData);
        m_grandparentScroll.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_parentScroll.OnEndDrag(eventData);
        m_grandparentScroll.OnEndDrag(eventData);
    }
    
    public void OnScroll(PointerEventData data)
    {
        m_parentScroll.OnScroll(data);
        m_grandparentScroll.OnScroll(data);
    }
}
