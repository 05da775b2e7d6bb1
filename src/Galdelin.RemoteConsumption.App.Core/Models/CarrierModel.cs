/*
 * Holds a carrier as the backend lists it and derives display values from CurrentConsumption,
 * treating a missing consumption as zero metres.
 */
namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// A cable carrier as the backend lists it.
    /// </summary>
    public class CarrierModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Barcode { get; set; }

        public string SerialNumber { get; set; }

        public string Description { get; set; }

        public string StockDescription { get; set; }

        public string CollectionAddressText { get; set; }

        public int PossessionDays { get; set; }

        public ConsumptionModel CurrentConsumption { get; set; }

        /// <summary>
        /// Metres left; for example, total 100 with 30 consumed gives 70.
        /// </summary>
        public decimal AvailableAmount => CurrentConsumption == null ? decimal.Zero : CurrentConsumption.TotalAmount - CurrentConsumption.ConsumptionAmount;

        /// <summary>
        /// Fraction still left, from 1 (unused) to 0 (used up).
        /// </summary>
        public double ConsumptionProgress => CurrentConsumption == null || CurrentConsumption.TotalAmount == decimal.Zero ? 0 : (double)(AvailableAmount / CurrentConsumption.TotalAmount);

        /// <summary>
        /// Shows consumed metres out of the total with one decimal, for example 30.0m van 100.0m.
        /// The decimal separator follows the current culture.
        /// </summary>
        public string ConsumptionState => $"{CurrentConsumption?.ConsumptionAmount ?? decimal.Zero:0.0}m van {CurrentConsumption?.TotalAmount ?? decimal.Zero:0.0}m";

        /// <summary>
        /// Has the same shape but shows the metres still available, for example 70.0m van 100.0m.
        /// </summary>
        public string ConsumptionStateV2 => $"{AvailableAmount:0.0}m van {CurrentConsumption?.TotalAmount ?? decimal.Zero:0.0}m";
    }
}
