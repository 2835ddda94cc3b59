/*
 * A penalty active on a cab, with its code, its name and an optional start and end.
 */
using System;

namespace Pilot.Logic.Models
{
    public class ActivePenalty
    {
        public string AppKey { get; set; }
        public int CabId { get; set; }
        public string CabIdentifier { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }
}
