/*
 * Bindable item carrying a municipality's name, ID, image and integer fields. Only Bilde raises
 * PropertyChanged, so bound views refresh when it is replaced but not when the auto-properties
 * change.
 */
namespace Talsalia
{
    public class KommuneVarslingerEnum : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        Xamarin.Forms.ImageSource oaameldt;

        public Xamarin.Forms.ImageSource ImageSource { get; set; }
        public string Name { get; set; }
        public int KommuneID { get; set; }
        public int Paameldt { get; set; }
        public int Hoyde { get; set; }
        public int Bredde { get; set; }

        public Xamarin.Forms.ImageSource Bilde
        {
            get { return oaameldt; }
            set
            {
                // Compares references, so reassigning the same instance raises no event.
                if ((object)value != (object)oaameldt)
                {
                    oaameldt = value;
                    OnPropertyChanged(nameof(Bilde));
                }
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps an unsubscribe between the null check and Invoke from causing a
            // null call.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
