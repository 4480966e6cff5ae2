using System.Collections.Generic;
using System.ComponentModel;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Base of view models that notify bindings of property changes.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value when it differs and notifies each named property.
        /// </summary>
        /// <returns>Whether the value changed.</returns>
        protected bool SetProperty<T>(ref T field, T value, params string[] propertyNames)
        {
            // With default equality, setting an equal value stores nothing and raises no events.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            // Several names let one field notify dependent properties. No names stores the value
            // without notifying.
            foreach (string propertyName in propertyNames)
            {
                NotifyPropertyChanged(propertyName);
            }
            return true;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if ( PropertyChanged != null )
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
} // LORVIVIO.Editor namespace
