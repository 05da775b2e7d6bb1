namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// The logged-in user's details as SettingsUserInfoPage shows and saves them.
    /// </summary>
    public class UserInfoModel
    {
        public string CompanyName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public AddressModel Address { get; set; }
    }
}
