/*
 * Unit tests that call the app's logic directly, without a driver: comment-token translation, the
 * night-window time check and the choice of a ride-offer sound resource.
 */
using Pilot.Logic;
using Xunit;

namespace Pilot.Tests;

/// <summary>Rules of the app's own logic that the offer rows, sounds and night mode rest on.</summary>
public class LogicRulesTests
{
    [Fact]
    public void CommentTokensAreTranslatedOnlyWithoutAnExplicitOption()
    {
        // With no explicit option, the bracketed token is replaced by its translation; with an
        // explicit option, the token text is kept.
        Assert.Contains("Bagaje", OptionTranslations.ProcessComments("Bloc A [lge]", null));
        Assert.Contains("[lge]", OptionTranslations.ProcessComments("Bloc A [lge]", "Luggage"));
    }

    [Fact]
    public void NightWindowWrapsPastMidnightAndEqualBoundsMeanAllDay()
    {
        // The 22:00 to 06:00 window wraps midnight, so 23:30 and 05:00 are inside and noon is
        // outside. The 06:00 to 19:00 window does not hold 23:30, and equal bounds count as the
        // whole day.
        var night = (Start: new TimeSpan(22, 0, 0), End: new TimeSpan(6, 0, 0));
        Assert.True(new DateTime(2026, 1, 1, 23, 30, 0).IsTimeOfDayBetween(night.Start, night.End));
        Assert.True(new DateTime(2026, 1, 1, 5, 0, 0).IsTimeOfDayBetween(night.Start, night.End));
        Assert.False(new DateTime(2026, 1, 1, 12, 0, 0).IsTimeOfDayBetween(night.Start, night.End));
        Assert.False(new DateTime(2026, 1, 1, 23, 30, 0).IsTimeOfDayBetween(new TimeSpan(6, 0, 0), new TimeSpan(19, 0, 0)));
        Assert.True(new DateTime(2026, 1, 1, 12, 0, 0).IsTimeOfDayBetween(night.Start, night.Start));
    }

    [Fact]
    public void FreeRideDefaultSoundDependsOnTheTenantAndUnknownNamesFallBack()
    {
        // With no tenant, the free-ride default is new_ride_ks; with the tenant, it is
        // new_ride_no_station. An empty name keeps the type's default, a known name is used as is,
        // and the differently cased name is expected to give new_ride_station.
        Assert.Equal(Resource.Raw.new_ride_ks, NotificationType.NoStation.GetSoundResourceId("normal", null));
        Assert.Equal(Resource.Raw.new_ride_no_station, NotificationType.NoStation.GetSoundResourceId("normal", "DEV1DEO"));
        Assert.Equal(Resource.Raw.new_ride_station, NotificationType.Station.GetSoundResourceId("", "DEV1DEO"));
        Assert.Equal(Resource.Raw.police, NotificationType.NoStation.GetSoundResourceId("police", "DEV1DEO"));
        Assert.Equal(Resource.Raw.new_ride_station, NotificationType.NoStation.GetSoundResourceId("Police", "DEV1DEO"));
    }
}
