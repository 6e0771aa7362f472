using Core.Debugging;
using Core.Localisation;
using Core.Notifications;
using Core.Savers;
using Core.Utils;
using EvrarioObjects;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class Is a cell for a Inventroy List, It handles the info from the Inventory
/// Item and sets the State of the Inventory Item cell. States 
/// Such as LOCKED UNLOCKED EQUIPPED
/// </summary>
public class InventoryItemCellBase : BaseBehaviour
{
	private const string INVENTORY = "inventory";
    /// <summary>
    /// This shows that this Cell state is locked this will effect Cells that don't hold default Items,
    /// This will make the image greyed out
    /// </summary>
    [SerializeField] protected GameObject m_unlockedOverlay;
    /// <summary>
    /// Optional equip button, shown only while the cell is unlocked.
    /// </summary>
    [SerializeField] protected GameObject m_equipButton;
    /// <summary>
    /// This shows that this Cell state is equipped, this will be effecting both defaults and non defaults.
    /// This will be used when this cell is showing equipped, allowing the cell to show a border of some sort.
    /// </summary>
    [SerializeField] protected GameObject m_equippedOverlay;
    /// <summary>
    /// This is a text of sorts when the Cell is locked an image should probably be shown saying so.
    /// </summary>
    [SerializeField] protected GameObject m_titleLockedImage;
    /// <summary>
    /// Title of the Inventory Item this will show in the cell when its unlocked atm
    /// </summary>
    [SerializeField] protected Text m_title;
    /// <summary>
    /// Image of the Inventory Item this will show in the cell in the center of the cell
    /// </summary>
    [SerializeField] protected Image m_image;
    /// <summary>
    /// This shows the states that the cell could be in:
    /// LOCKED                      : When the cell is locked ( This can mean differnet things depending if its a default or not but its usually unlocked by a level
    /// UNLOCKED                    : When the cell is unlocked ( can be shown but shows it is not equipped)
    /// EQUIPPED                    : Item is equipped ( This will just turn on a border)
    /// REWARD                      : Cell is shown on a reward screen
    /// </summary>
    public enum CellState
    {
        LOCKED = 0,
        UNLOCKED,
		EQUIPPED,
        REWARD,
        NUM
    }
    
    private CellState                   m_state;
    private InventoryItem               m_item;
    private InventoryItemAccessor       m_itemInfo;

    /// <summary>
    /// This in short sets the cell to locked, unlocked, equipped
    /// </summary>
	public void Config(InventoryItem item)
	{
        // The item is kept even when it is null, and SetState and the notification widget still
        // run after that.
        m_item = item;
	    if (m_item != null)
	    {
	        m_itemInfo = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(m_item);

	        if (m_itemInfo != null)
	        {
	            // Title and image are set only when the item has accessor info; otherwise the cell
	            // keeps whatever it showed before.
	            m_title.text = TextManager.Get(m_itemInfo.localisationKey);
	            m_image.sprite = m_itemInfo.displayImage;
	        }
	        else
	        {
	            Debugger.Log(
	                "GetItemInformation returned null. Check items on game settings or ThemeManager Instance");
	        }
	    }
	    else
	    {
	        Debugger.Log("item was null");
	        m_itemInfo = null;
	    }
		// State is applied after the item info lookup, because SetState does nothing while
		// m_itemInfo is null.
		SetState();
		SetNotificationWidget();
	}

    #region unity calls
    protected override void Start()
    {
        base.Start();

    }
    #endregion

    private void SetNotificationWidget()
    {
        NotificationWidget widget = GetComponentInChildren<NotificationWidget>();

        // The widget is keyed by the item's clientID under the "inventory" channel.
        if (widget != null && m_item != null)
        {
            widget.Configure(
                new[]
                {
                new Notification(m_item.clientID, INVENTORY),
                }, false);
        }
    }

    private bool IsItemUnlocked(InventoryItem item)
    {
        // An item is unlocked once the player owns at least one.
        return MonoSingleton<Evrario.MutationHistoryManager>.Instance.GetInventoryCount(item.code) > 0;
    }

    public void OnCellPressed()
    {
		Debugger.Log("OnCellPressed. Current Cell State "+m_state);
		// Only an UNLOCKED cell reacts to a press; LOCKED, EQUIPPED and REWARD presses do nothing.
		switch (m_state)
        {
		    case CellState.LOCKED:
		    {
		    } break;
		    case CellState.UNLOCKED:
		    {
				EquipItem();		        
		    } break;
		    case CellState.EQUIPPED:
		    {
		    } break;
		}
    }
    
    protected virtual void SetLocked()
    {
        // Each Set* method records the state first and then toggles its overlays. Subclasses
        // overriding these methods must keep the SetState call.
        SetState(CellState.LOCKED);

        m_unlockedOverlay.SetActive(true);
        m_equippedOverlay.SetActive(false);
        m_titleLockedImage.SetActive(true);
        m_title.gameObject.SetActive(false);

        if (m_equipButton != null)
        {
            m_equipButton.SetActive(false);
        }

        // Only alpha changes, to 0.3, so the sprite's tint is kept while it looks faded.
        m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 0.3f);
    }

    protected virtual void SetUnlocked()
    {
        SetState(CellState.UNLOCKED);

        m_unlockedOverlay.SetActive(false);
        m_equippedOverlay.SetActive(false);
        m_titleLockedImage.SetActive(false);
        m_title.gameObject.SetActive(true);

        if (m_equipButton != null)
        {
            m_equipButton.SetActive(true);
        }

        // The full alpha is restored here because the locked state lowered it.
        m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 1);
    }

    protected virtual void SetEquipped()
    {
        SetState(CellState.EQUIPPED);

        m_unlockedOverlay.SetActive(false);
        m_equippedOverlay.SetActive(true);
        m_titleLockedImage.SetActive(false);
        m_title.gameObject.SetActive(true);

        if (m_equipButton != null)
        {
            m_equipButton.SetActive(false);
        }

        m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 1f);
    }

    /// <summary>
    /// The reward layout leaves the image colour untouched, so a previous locked fade carries over.
    /// </summary>
    protected virtual void SetRewardScreen()
    {
        SetState(CellState.REWARD);

        m_unlockedOverlay.SetActive(false);
        m_equippedOverlay.SetActive(false);
        m_titleLockedImage.SetActive(false);
        m_title.gameObject.SetActive(true);

        if (m_equipButton != null)
        {
            m_equipButton.SetActive(false);
        }


    }  

    public CellState GetState()
    {
        return m_state;
    }

    public void SetState(CellState state)
    {
        m_state = state;
    }

	private void EquipItem()
	{
		MonoSingleton<InventoryItemThemeManager>.Instance.EquipItem(m_item);
		// Only this cell's state field is updated here, without its overlays. Other cells and the
		// overlays change only after a Refresh, presumably driven by the item-equipped event.
		SetState(CellState.EQUIPPED);
		UIEvents.SendItemEquipped();
	}

    public void Refresh()
    {
        SetState();
    }

    /// <summary>
    /// A default item with no saved entry for its category counts as equipped, so every category
    /// shows one equipped item before the player first chooses.
    /// </summary>
    private void SetState()
    {
        if (m_itemInfo != null)
        {
            bool isDefault = m_itemInfo.isDefault;
            
            //if this is not default is it locked on this deveice?
            if(!isDefault)
            {
                bool isUnlocked = IsItemUnlocked(m_item);

                if(isUnlocked)
                {
                    bool isEquipped = MonoSingleton<InventoryItemThemeManager>.Instance.IsItemEquipped(m_item);

                    if (isEquipped)
                    {
                        SetEquipped();
                    }
                    else
                    {
                        SetUnlocked();
                    }
                }
                else
                {
                    SetLocked();
                }
            }
            //it is a default item so it is unlocked by default, if theres no category set in the save data that means its never been used, so its default, so this one is equipped.
            //if there is a catagory in the save data but its not this items client Id, then this item is just not equipped. and is unlocked unless the skin is eqipped
            else
            {
                //it is equipped
                bool isEquipped = MonoSingleton<InventoryItemThemeManager>.Instance.IsItemEquipped(m_item);
                if (isEquipped)
                {
                    SetEquipped();
                }
                else
                {
                    //check if this category has data ( the local save data, if it doesn set this as equipped)
                    bool isDataForCategory = MonoSingleton<InventoryItemThemeManager>.Instance.IsDataForCategory(m_item);
                    // Saved data exists for this category but names another item, so this default
                    // is only unlocked.
                    if(!isDataForCategory)
                    {
                        SetEquipped();
                    }
                    else
                    {
                        SetUnlocked();
                    }
                }
            }
        }
    }
}
