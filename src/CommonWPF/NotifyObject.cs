/*
 * Base class for objects that report property changes through INotifyPropertyChanged. Subclasses
 * call RaisePropertyChanged with the property's name after they change its value.
 */
using System.ComponentModel;

namespace CommonWPF
{
    public class NotifyObject : INotifyPropertyChanged
    {
        #region constructors

        public NotifyObject()
        {
            //constructor
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first lets the null check and the call use the same handler
            // list, even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
