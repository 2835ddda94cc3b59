/*
 * Plain data holder pairing a list of string values with a server timestamp and a cache timestamp.
 */
using System;
using System.Collections.Generic;

namespace Pilot.Services.Backend
{
    public class StationsCachePayload
    {
        public DateTime ServerTimestamp { get; set; }
        public DateTime CacheTimestamp { get; set; }
        public List<string> Values { get; set; }
    }
}
