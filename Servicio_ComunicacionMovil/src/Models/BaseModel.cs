/*
 * Base for models that tell subscribers a property changed, by raising PropertyChanged from
 * RaisePropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Servicio_ComunicacionMovil.Models
{
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName = null)
        {
            // The local copy keeps the null check and the call on the same delegate, even if a
            // handler unsubscribes in between.
            PropertyChangedEventHandler changed = PropertyChanged;

            if (changed != null)
                changed(this, new PropertyChangedEventArgs(propertyName));
        }
        
    }
}
