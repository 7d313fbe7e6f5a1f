/*
 * Holds the one shared collection of municipality rows. AddItem turns a status string into a row
 * and appends it, ClearAllU empties it, and the bound ListView follows both through
 * ObservableCollection notifications.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;


namespace Talsalia
{
    public static class KommuneVarslingerData
    {
        public static ObservableCollection<KommuneVarslingerEnum> theList = new ObservableCollection<KommuneVarslingerEnum>();

        public static void AddItem(String img, String Name,int kontroller_id,String paameldt,bool fylke=false)
        {
            var item = new KommuneVarslingerEnum();

            // Only "YES" and "NO" get a check image. Any other string gets Paameldt 0, Bredde 40
            // and no Bilde from this method.
            if (paameldt == "YES")
            {
                item.Paameldt = 1;
                item.Bilde = "checkon.png";
            }
            else if (paameldt =="NO")
            {
                item.Paameldt = 0;
                item.Bilde = "checkoff.png";
            }
            else
            {
                item.Bredde = 40;
                item.Paameldt = 0;
            }

            item.Name = Name;
            item.ImageSource = img;
            item.ImageSource = img;

            item.KommuneID = kontroller_id;

            theList.Add(item);

            // Marks this item as the current county, which the list page uses when a non-premium
            // user acts on the whole county.
            if (fylke)
            {
                Globals.gCurrentFylke = item;
            }
        }

        public static void ClearAllU()
        {
            theList.Clear();
        }

        public static int GetKontrollID(int index)
        {

            return 0;
        }
    }
}
