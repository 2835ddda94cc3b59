namespace Pilot.Logic
{
    public static class NotificationSoundHelpers
    {
        /// <summary>
        /// A blank tenant counts as "WELVINOR". A blank or "normal" identifier picks the default
        /// sound by type, and only NoStation depends on the tenant. Identifiers match exactly and
        /// are case-sensitive. Any unknown identifier falls back to new_ride_station.
        /// </summary>
        public static int GetSoundResourceId(this NotificationType type, string soundIdentifier, string tenant = null)
        {
            if (string.IsNullOrWhiteSpace(tenant))
                tenant = "WELVINOR";

            if (string.IsNullOrWhiteSpace(soundIdentifier) || soundIdentifier == "normal")
            {
                return type switch
                {
                    NotificationType.Station => Resource.Raw.new_ride_station,
                    NotificationType.NoStation => (tenant == "WELVINOR" ? Resource.Raw.new_ride_ks : Resource.Raw.new_ride_no_station),
                    _ => Resource.Raw.new_ride_station,
                };
            }

            return soundIdentifier switch
            {
                "bells" => Resource.Raw.bells,
                "car_alarm" => Resource.Raw.car_alarm,
                "car_alarm1" => Resource.Raw.car_alarm1,
                "digital" => Resource.Raw.digital,
                "doorbell" => Resource.Raw.doorbell,
                "organ" => Resource.Raw.organ,
                "organ2" => Resource.Raw.organ2,
                "organ3" => Resource.Raw.organ3,
                "organ4" => Resource.Raw.organ4,
                "police" => Resource.Raw.police,
                "power" => Resource.Raw.power,
                "radio" => Resource.Raw.radio,
                "techno" => Resource.Raw.techno,
                "trumpet" => Resource.Raw.trumpet,
                "warning" => Resource.Raw.warning,
                "whistle" => Resource.Raw.whistle,
                "whistle2" => Resource.Raw.whistle2,
                _ => Resource.Raw.new_ride_station,
            };
        }
    }
}
