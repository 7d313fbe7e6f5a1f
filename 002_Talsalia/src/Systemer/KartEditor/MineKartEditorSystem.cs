/*
 * Declares a class whose only member is an empty constructor.
 */
namespace Talsalia.Systemer.KartEditor
{
    public class MineKartEditorSystem
    {
        public MineKartEditorSystem()
        {
        }
    }
}
