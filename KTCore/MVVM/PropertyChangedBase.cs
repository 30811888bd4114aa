/*
 * Base class that lets a setter raise PropertyChanged by name; nothing is raised when no handler
 * is attached.
 */
using System.ComponentModel;

namespace KTCore.MVVM
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
