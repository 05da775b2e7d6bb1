/*
 * The login and PIN-reset body; in LoginPinPage, Password carries the typed PIN.
 */
namespace Galdelin.RemoteConsumption.App.Core.Models
{
    public class UserModel
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
