/// <summary>
/// The accessor asset of a theme item (a ball, a table...).
/// </summary>
public class InventoryItemThemeAccessor : InventoryItemAccessor
{
}
