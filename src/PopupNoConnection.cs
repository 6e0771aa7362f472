using Core.Utils;

/// <summary>
/// Tells the player that the device is offline, until the OK button closes it.
/// </summary>
public class PopupNoConnection : PopupBase
{
    public void OnOkPressed()
    {
        Close();
    }
}
