using System;

namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// The last booking on a carrier and whether it can still be undone; with no booking, only CanUndo is set.
    /// </summary>
    public class CanUndoConsumptionModel
    {
        public bool CanUndo { get; set; }

        public decimal? Amount { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? CreatedOn { get; set; }
    }
}
