/*
 * Wraps the shared UserDialogs loading dialog so the app can show and hide it with one call each.
 */
using Acr.UserDialogs;

namespace Talsalia
{
    public static class LasteIndikator
    {
        public static void VisIndikator(string indikator)
        {
            UserDialogs.Instance.ShowLoading(indikator);
        }

        public static void SkjulIndikator()
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
