/*
 * Holds an integer id and a string payload as public fields.
 */
namespace Assets.SimpleAndroidNotifications
{
    public class NotificationCallback
    {
        public int Id;
        public string Data;
    }
}
