/*
 * Keeps comment entries in one static `ObservableCollection` shared by the whole app. `AddItem`
 * builds an entry from display strings and colours and appends it, and `ClearAllU` empties the
 * list. Because the collection raises change notifications, a `ListView` bound to it, like the one
 * in `KommentarerUI`, shows additions and clears without rebinding.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Talsalia.UI
{
    /// <summary>
    /// One comment row. Distance, time and coordinates are kept as ready-made strings, with
    /// separate colours for the distance and time texts.
    /// </summary>
    public class KommentarerEnum
    {
        public string Name { get; set; }
        public string Avstand { get; set; }

        public Color AvstandFarge { get; set; }
        public Color TidspunktFarge { get; set; }
        public string Melding { get; set; }
        public int KontrollID { get; set; }
        public string Lengdegrad { get; set; }
        public string Breddegrad { get; set; }
        public string Tidspunkt { get; set; }
    }

    public static class KommentarerData
    {
        /// <summary>
        /// A single list shared by every page that binds to it.
        /// </summary>
        public static ObservableCollection<KommentarerEnum> kommentarLista = new ObservableCollection<KommentarerEnum>();

        public static void SorterEtterAvstand()
        {
        }

        /// <summary>
        /// Appends to the end, so the list keeps call order. The `tidato` argument is stored in
        /// `Tidspunkt`.
        /// </summary>
        public static void AddItem(string Name, string Avstand, string Melding, int kontroller_id, string lengdegrad,string breddegrad, string tidato, Color tidspunktFarge, Color avstandFarge)
        {
            KommentarerEnum kommentarObj = new KommentarerEnum()
            {
                Avstand = Avstand,
                Melding = Melding,
                Name = Name,
                KontrollID = kontroller_id,
                Lengdegrad = lengdegrad,
                Breddegrad = breddegrad,
                Tidspunkt = tidato,
                AvstandFarge = avstandFarge,
                TidspunktFarge = tidspunktFarge
                
            };

           

            kommentarLista.Add(kommentarObj);

        }

        /// <summary>
        /// Empties the shared list, which also clears any bound view.
        /// </summary>
        public static void ClearAllU()
        {
            kommentarLista.Clear();
        }
    }
}
