/*
 * Declares a platform hook that resets the app's badge count.
 */
namespace Talsalia
{
    public interface PushPlatformSpecifics
    {
        void ResetBadgeCount();
    }
}
