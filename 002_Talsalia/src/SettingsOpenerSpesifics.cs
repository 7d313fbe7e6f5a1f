/*
 * Declares a platform hook that opens the settings screen.
 */
namespace Talsalia
{
    public interface SettingsOpenerSpesifics
    {
        void OpenSettings();
    }
}
