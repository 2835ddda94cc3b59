/*
 * Routing results: a list of routes, each carrying a distance.
 */
using Evnolio.Mobile.Communications.Common.Models.Api;
using System.Collections.Generic;

namespace Pilot.Logic.Models
{
    public class RouteResult
    {
        public decimal Distance { get; set; }
    }

    public class RoutingResult
    {
        public List<RouteResult> Routes { get; set; }
    }
}
