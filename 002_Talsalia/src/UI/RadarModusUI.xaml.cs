/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads the page's compiled XAML
 * layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Talsalia.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadarModusUI : ContentPage
    {
        public RadarModusUI()
        {
            // Builds the controls declared in the XAML; until this runs, the page's named elements
            // are null.
            InitializeComponent();
        }
    }
}
