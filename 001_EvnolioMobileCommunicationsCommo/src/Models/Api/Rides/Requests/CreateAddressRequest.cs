/*
 * Request to create an address tied to a ride: the address name, request type, details and a
 * timestamp.
 */
using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api.Rides.Requests
{
    public class CreateAddressRequest : IRideIdentification
    {
        public string AddressName { get; set; }

        public string RequestType { get; set; }

        public string Details { get; set; }

        public string RideIdentifier { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
