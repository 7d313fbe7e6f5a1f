/*
 * Plain holder with one public string field, TextTitle, and no behavior.
 */
namespace Talsalia.UI.Elements
{
    public class RoundButtons
    {
        public string TextTitle;
    }
}
