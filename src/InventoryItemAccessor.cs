using UnityEngine;

/// <summary>
/// This is the base script for the information of ScriptableObjects that hold Accessor Information
/// </summary>
public abstract class InventoryItemAccessor : ScriptableObject
{
	/// <summary>
	/// Client ID specifies the client ID which the ScriptableObject is referencing on the Client
	/// </summary>
	public string clientID;

	/// <summary>
	/// Category specifies the category of the accessor that is currently being represented  
	/// </summary>
	public string category;

	/// <summary>
	/// LocalisationKey specifies the localisation key of the accessor that is currently being represented
	/// </summary>
	public string localisationKey;

	/// <summary>
	/// CategoryLocalisationKey specifies the localisation key of the accessor's category that is currently being represented
	/// </summary>
	public string categoryLocalisationKey;

	/// <summary>
	/// Description of the accessor.
	/// </summary>
	public string description;

	/// <summary>
	/// displays the image which the Scriptable object will represent
	/// </summary>
	public Sprite displayImage;

	/// <summary>
	/// isDefault specifies if this accessor is the default item meaning it should be unlocked by default or not
	/// </summary>
	public bool isDefault;
}
