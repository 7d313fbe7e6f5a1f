using System.Collections.ObjectModel;

namespace Talsalia.KartEditor
{
    /// <summary>
    /// Rows of the own-areas page, kept as static state like KommuneVarslingerData.
    /// </summary>
    public static class MineKart_DataBehandler
    {
        public static ObservableCollection<MineKart_EnumData> theList = new ObservableCollection<MineKart_EnumData>();

        /// <summary>
        /// svar "YES" is an active area, "NO" an inactive one; any other value, as for the
        /// create-new row, gives no tick and a 40-wide icon.
        /// </summary>
        public static void AddItem(string bilde, string navn, int kart_id, string svar)
        {
            var item = new MineKart_EnumData { ImageSource = bilde, Name = navn, KommuneID = kart_id };
            if (svar == "YES")
            {
                item.Paameldt = 1;
                item.Bilde = "checkon.png";
            }
            else if (svar == "NO")
            {
                item.Bilde = "checkoff.png";
            }
            else
            {
                item.Bredde = 40;
            }
            theList.Add(item);
        }

        public static void ClearAllU()
        {
            theList.Clear();
        }
    }
}
