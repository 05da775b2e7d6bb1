namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// A carrier's length in metres and how much of it is consumed.
    /// </summary>
    public class ConsumptionModel
    {
        public decimal TotalAmount { get; set; }

        public decimal ConsumptionAmount { get; set; }
    }
}
