/*
 * Holds five address parts. Each setter stores its value and then calls NotifyPropertyChanged,
 * even when the value is unchanged, because no equality check is made.
 */
using Galdelin.RemoteConsumption.App.Core.Utils;

namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// A collection address; it notifies, since the return form binds it two-way and code fills it.
    /// </summary>
    public class AddressModel : ModelBase
    {
        /// <summary>
        /// The fields are written only through the setters, so every change passes through the
        /// notification.
        /// </summary>
        private string _street;
        private string _houseNumber;
        private string _zipCode;
        private string _city;
        private string _country;

        public string Street
        {
            get => _street;
            set { _street = value; NotifyPropertyChanged(); }
        }

        public string HouseNumber
        {
            get => _houseNumber;
            set { _houseNumber = value; NotifyPropertyChanged(); }
        }

        public string ZipCode
        {
            get => _zipCode;
            set { _zipCode = value; NotifyPropertyChanged(); }
        }

        public string City
        {
            get => _city;
            set { _city = value; NotifyPropertyChanged(); }
        }

        public string Country
        {
            get => _country;
            set { _country = value; NotifyPropertyChanged(); }
        }
    }
}
