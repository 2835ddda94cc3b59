/*
 * Event data for a bid: an identifier, an optional distance, minutes and a trigger.
 */
using System;

namespace Pilot.Logic
{
    public class BidEventArgs : EventArgs
    {
        public string Identifier { get; set; }
        public decimal? Distance { get; set; }
        public short Minutes { get; set; }
        public string Trigger { get; set; }
    }
}
