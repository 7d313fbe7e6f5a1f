/*
 * Bindable model for one control type: only Bilde and AvEllerPaa raise PropertyChanged through
 * OnPropertyChanged, and the remaining auto-properties notify nothing.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Talsalia
{
    public class TypeKontrollEnum : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate; with no subscribers nothing is logged.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            PKDebugger.ConsoleOutput("Vi har en property change");
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ImageSource ImageSource { get; set; }
        public string Name { get; set; }
        public int TypeKontrollID { get; set; }

        ImageSource oaameldt;

        public bool Paameldt { get; set; }
        public int Hoyde { get; set; }
        public int Bredde { get; set; }
        public ImageSource Bilde
        {
            get { return oaameldt; }
            set
            {
                // Skips notification when the same value is assigned again.
                if (value != oaameldt)
                {
                    oaameldt = value;
                    OnPropertyChanged("Bilde");
                }
            }
        }
        /// <summary>
        /// Setting AvEllerPaa notifies even when the value is unchanged, while setting Paameldt
        /// directly does not notify.
        /// </summary>
        public bool AvEllerPaa
        {
            get
            {
                return this.Paameldt;
            }
            set
            {
                this.Paameldt = value;
                OnPropertyChanged("AvEllerPaa");
            }
        }
    }
}
