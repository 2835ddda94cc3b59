using Evnolio.Mobile.Communications.Common.Models.Api;
using System;
using System.Linq;

namespace Pilot.Logic.Models
{
    /// <summary>
    /// Describes a casted order (the data contract between client and server).
    /// </summary>
    public sealed class OrderData
    {
        public string RegistrationCode { get; set; }
        public string Identifier { get; set; }
        public int Retry { get; set; }
        public string ClientName { get; set; }
        public string Address { get; set; }
        public string Comments { get; set; }
        public string Option { get; set; }
        public string FormattedComments { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public bool HasExactLocation { get; set; }
        public string InitiatorType { get; set; }
        public bool InStation { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime ParticipatingLimit { get; set; }
        public DateTime ScreenTimeLimit { get; set; }
        public short CurrentSeconds { get; set; }
        public short Participants { get; set; }
        public short SpecifiedMinutes { get; set; }
        public bool Subscribed { get; set; }
        public bool AckReceived { get; set; }
        public bool AckResolution { get; set; }
        public string AckMessage { get; set; }
        public string ConfirmationMessage { get; set; }

        public bool IsExpanded { get; set; }
        public DistanceInfo DistanceInfo { get; set; }

        public bool IsConfirmed { get; set; }

        public bool IsFaultNotified { get; set; }

        /// <summary>
        /// Gets or sets the estimation in seconds from the user when he/she confirms the ride.
        /// </summary>
        public decimal? ActualEstimation { get; set; }

        /// <summary>
        /// Gets the distance of the order from the current location of the client.
        /// </summary>
        public decimal Distance
        {
            get
            {
                // Returns -1 as a sentinel when no distance is known. Routed distance is preferred
                // over straight-line distance.
                if (InStation)
                    return DistanceInfo?.InStationDistance ?? -1;

                var deviceDistance = DistanceInfo?.DeviceDistances?.FirstOrDefault(dd => dd.DeviceAppCode == RegistrationCode);

                // If there is no registration code present that means that the server couldn't resolve distance from the user's location
                // this can happen if the location provider is unreliable or the device is disconnected for a long time
                return deviceDistance?.RoutedDistance ?? deviceDistance?.StraightDistance ?? -1;
            }
        }

        public decimal Duration
        {
            get
            {
                // A driver's own estimate wins, even when the order has no exact location.
                if (ActualEstimation.HasValue)
                    return ActualEstimation.Value;
                // If we don't have an exact location, don't even bother to calculate the duration
                if (!HasExactLocation)
                    return -1;

                if (InStation)
                    return DistanceInfo?.InStationDuration ?? -1;

                var deviceDistance = DistanceInfo?.DeviceDistances?.FirstOrDefault(dd => dd.DeviceAppCode == RegistrationCode);
                return deviceDistance?.RoutedDuration ?? -1;
            }
        }

        // Calculated properties
        public string FormattedDistance
        {
            get
            {
                // Divides by 1000 and rounds to two decimals: 2346 gives "2.35 Km". A zero
                // distance or an inexact location shows the unknown-distance text. A negative
                // distance shows nothing.
                if (Distance < 0)
                    return string.Empty;
                else if (Distance > 0 && HasExactLocation)
                    return $"{Math.Round((Distance / 10 / 100), 2)} Km";
                return "Adresă nouă - Distanță necunoscută";
            }
        }

        public bool IsCancelled { get; set; }
        public bool IsSold { get; set; }

        /// <summary>
        /// Cancelled or sold orders hide both bid buttons. The extra button also needs
        /// CurrentSeconds above zero.
        /// </summary>
        public bool IsPrimaryBidButtonVisible => !Subscribed && !IsCancelled && !IsSold;
        public bool IsAdditionalBidButtonVisible => CurrentSeconds > 0 && !IsCancelled && !IsSold;
    }
}
