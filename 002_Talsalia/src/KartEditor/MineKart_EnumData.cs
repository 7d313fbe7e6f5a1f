/*
 * Holds display data for one item: two images, a name and several integers, where only Bilde
 * raises PropertyChanged, so bindings to the other properties do not see later changes.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Talsalia.KartEditor
{
    public class MineKart_EnumData : INotifyPropertyChanged
    {
      
        public event PropertyChangedEventHandler PropertyChanged;

        public ImageSource ImageSource { get; set; }
        public String Name { get; set; }
        public int KommuneID { get; set; }
        public int Paameldt { get; set; }
        public int Hoyde { get; set; }
        public int Bredde { get; set; }
        private ImageSource oaameldt;


        public ImageSource Bilde
        {
            get
            {
                return oaameldt;
            }
            set
            {
                // Assigning the same value again raises no notification.
                if (value != oaameldt)
                {
                    oaameldt = value;
                    OnPropertyChanged("Bilde");
                }
            }
        }
        public virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot make the call hit null.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
  
}
