using System.ComponentModel;

namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// Outcome of the PIN change checks; the description is the message the page shows.
    /// </summary>
    public enum PinError
    {
        [Description("Vul alle velden in.")]
        EmptyFields,
        [Description("De nieuwe pincodes komen niet overeen.")]
        NoMatch,
        [Description("De nieuwe pincode moet anders zijn dan de huidige.")]
        NoNewPin,
        NoError
    }
}
