/*
 * Base for bindable models: subclasses call NotifyPropertyChanged from a setter, and
 * CallerMemberName supplies that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galdelin.RemoteConsumption.App.Core.Utils
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
