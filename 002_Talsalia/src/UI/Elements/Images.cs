using Xamarin.Forms;

namespace Talsalia.UI.Elements
{
    // static class definerer Images som et statisk objekt
    // man slipper å opprette objektinstans.
    public static class Images
    {
        /// <summary>
        /// A single shared Image instance; a View can have only one parent, so placing it on two
        /// pages at once will not work.
        /// </summary>
        public static Image MainLogoImage =
         new Image
         {
             Source = ("translogo2.png")
         };

        /// <summary>
        /// Path comes from the translation table and is read once, when the class is first used.
        /// </summary>
        public static Image FontLogo =
         new Image
         {
             Source = (i18n.Tekst("TEXT_LOGO_PATH"))
         };
    }
}
