/*
 * The body that ApiClient.SaveCredentials sends: the current PIN and the new one.
 */
namespace Galdelin.RemoteConsumption.App.Core.Models
{
    public class EditCredentialsModel
    {
        public string OldPincode { get; set; }

        public string NewPincode { get; set; }
    }
}
