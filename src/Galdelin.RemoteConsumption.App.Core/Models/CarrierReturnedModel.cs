/*
 * The body that ApiClient.ReturnCarrier sends, holding only the collection address.
 */
namespace Galdelin.RemoteConsumption.App.Core.Models
{
    public class CarrierReturnedModel
    {
        public AddressModel CollectionAddress { get; set; }
    }
}
