/*
 * The body that ApiClient.ConsumeCarrier sends: the amount to book.
 */
namespace Galdelin.RemoteConsumption.App.Core.Models
{
    public class CreateConsumptionModel
    {
        public decimal Amount { get; set; }
    }
}
