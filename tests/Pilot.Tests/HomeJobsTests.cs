using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Backend;
using Pilot.Tests.Harness;
using Xunit;

namespace Pilot.Tests;

/// <summary>Issue 12: the home screen — offers, bids, confirmation, floating card, station, map, connection, messages badge (J08–J21).</summary>
public class HomeJobsTests
{
    private const string Cab = "CT-12";
    private const string NoCardPermission = "toast: Nu se poate afișa cursa din fundal - lipsă permisiune!";

    // J08: the toggle tells the hub, toasts and recolours the toolbar; while off the dispatcher offers nothing.
    [Fact]
    public async Task J08_ToggleNotificationsTellsTheHubAndRecoloursTheToolbar()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        var off = d.Run("menu toggleNotifications");
        Assert.Contains("toast: Notificările sunt oprite. Nu mai primiți notificări la comenzi noi.", off);
        Assert.Contains($"toolbar \"Indicativ {Cab}\" — \"Notificări oprite\" [☰] [bg @color/androidx_core_secondary_text_default_material_lollipop", off);
        Assert.Contains("toggleNotifications \"Notificări\" [unchecked] [icon @drawable/ic_menu_notifications_off filter SrcIn Red]", off);
        await Until(d, s => !s.FindDevice(key).Listening);
        Assert.Contains("offered to 0 listening driver(s)", d.Console("ride 44.1800 28.6400 Str. Oprit 1"));

        var on = d.Run("menu toggleNotifications");
        Assert.Contains("toast: Notificările sunt activate. Aplicația va primi notificări atunci când se fac comenzi.", on);
        Assert.Contains($"toolbar \"Indicativ {Cab}\" — \"Notificări activate\" [☰] [bg @color/material_darkteal", on);
        await Until(d, s => s.FindDevice(key).Listening);
    }

    // J09: a station ride and a free ride reach the list with their sounds; a tick sets the seconds; the station window ends in "TIMP EXPIRAT".
    [Fact]
    public async Task J09_OffersReachTheListTickAndExpire()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate(Cab);
        d.WaitForText("stationText \"Gara\"");
        var mark = Mark(d);
        d.Console("ride 44.1800 28.6400 station=Gara client=Ionescu comments=Bloc Str. Stației 1");
        var row = d.WaitForText("clientAddress \"Str. Stației 1\"");
        foreach (var text in new[] { "orderType \"ST\"", "clientName \"Ionescu\" [size 20]", "clientDistance \"0.99 Km\"", "order_cost \"Bloc\\n\"", "ProgressBar progressbar", "bidButton \"PARTICIPĂ\"", "[bg White]" })
            Assert.Contains(text, row);
        WaitSince(d, mark, "sound: new_ride_station");
        Assert.Contains("secondsLeft \"9 s\"", d.Run("tap ordersList 1"));
        d.Console("tick R1 6");
        Assert.Contains("participantsCount \"0 t\"", d.WaitForText("secondsLeft \"6 s\""));
        var expired = d.WaitForText("bidButton \"TIMP EXPIRAT\" [disabled]", 15);
        Assert.Contains("item_layout [bg LightGray]", expired);

        mark = Mark(d);
        d.Console("ride 44.1800 28.6400 client=Pop Str. Liberă 2");
        var free = d.WaitFor(s => s.Contains("clientAddress \"Str. Liberă 2\"") && !s.Contains("Str. Stației 1"));
        Assert.Contains("orderType \"LB\"", free);
        Assert.Contains("clientDistance \"0.98 Km\"", free);
        Assert.Contains("item_layout [bg LightBlue]", free);
        WaitSince(d, mark, "sound: new_ride_no_station");
    }

    // J10: PARTICIPĂ sends the bid with minutes, position and distance; the other rows wait for the answer;
    // the bid is in the event log the dispatcher asks for. Mistakes: offline → toast; a second ride cannot be bid on.
    [Fact]
    public async Task J10_BidSendsMinutesPositionAndDistance()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        d.Console("ride 44.1800 28.6400 client=Ionescu Str. Ofertă 1");
        d.WaitForText("Str. Ofertă 1");
        var initialized = Count(d, "<- InitializeConnection from");
        d.Run("network off");
        Assert.Contains("toast: Nu se poate participa la comandă - lipsă INTERNET!", d.Run("tap bidButton"));
        d.Run("network on");
        await Until(d, s => s.Journal.Count(l => l.Contains("<- InitializeConnection from")) > initialized);
        Assert.Null(d.State(s => s.FindRide("R1").Bids.FirstOrDefault()));

        var bidding = d.Run("tap bidButton");
        Assert.DoesNotContain("bidButton \"", bidding);
        Assert.Contains("bidAdButton \"3 min\" [disabled] [bg tint #FF03DB5A]", bidding);
        await Until(d, s => s.FindRide("R1").Bids.Any(b => b.AppKey == key));
        var bid = d.State(s => s.FindRide("R1").Bids.Single());
        Assert.Equal((short)3, bid.Minutes);
        Assert.Equal(984m, bid.Distance);
        Assert.Equal(44.1733m, bid.Latitude);
        Assert.Equal(28.6383m, bid.Longitude);

        d.Run("tap ordersList 1");
        d.Console("tick R1 4");
        Assert.Contains("participantsCount \"1 t\"", d.WaitForText("secondsLeft \"4 s\""));
        d.Console("ride 44.1810 28.6410 client=Popescu Str. Ofertă 2");
        var second = d.WaitForText("Str. Ofertă 2");
        Assert.Contains("bidButton \"AȘTEPTAȚI CONFIRMARE\" [disabled]", second);
        Assert.Contains("error: bidButton is disabled", d.Run("tap bidButton"));

        d.Console($"eventlog {key}");
        await Until(d, s => s.EventLogs.Any(e => e.AppKey == key && e.Content.Contains("\"Type\":1,") && e.Content.Contains("\"Value\":\"R1\"")
            && e.Content.Contains("Minute: 3") && e.Content.Contains("Trigger: CustomOrdersRecyclerAdapter")));
        Assert.False(d.State(s => s.FindRide("R2").Bids.Any()));
    }

    // J11: another minutes button changes the bid.
    [Fact]
    public async Task J11_MinuteButtonsChangeTheBid()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        d.Console("ride 44.1800 28.6400 Str. Minute 1");
        d.WaitForText("Str. Minute 1");
        d.Run("tap bidButton");
        await Until(d, s => s.FindRide("R1").Bids.Any(b => b.AppKey == key));
        var changed = d.Run("tap bidButton2");
        Assert.Contains("bidButton2 \"7 min\" [disabled] [bg tint #FF03DB5A]", changed);
        Assert.Contains("bidAdButton \"3 min\" [bg tint #FFFFC107]", changed);
        await Until(d, s => s.FindRide("R1").Bids.Single().Minutes == 7);
        Assert.Contains(d.Backend.State.Journal, l => l.Contains("<- ChangeBid R1 from") && l.Contains(": 7 min"));
    }

    // J12/J13: a tapped row grows and shows seconds, participants and ÎNCHIDE; the button and a left swipe remove rows.
    // Mistake: the ride bid on cannot be swiped away.
    [Fact]
    public async Task J12_J13_ExpandAndDismissOffers()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate(Cab);
        d.Console("ride 44.1800 28.6400 Str. Unu 1");
        d.Console("ride 44.1800 28.6400 Str. Doi 2");
        d.Console("ride 44.1800 28.6400 Str. Trei 3");
        d.WaitForText("row 3:");
        var expanded = d.Run("tap ordersList 1");
        var first = Row(expanded, 1);
        foreach (var text in new[] { "clientAddress \"Str. Unu 1\" [size 28]", "secondsLeft \"12 s\"", "participantsCount \"0 t\"", "dismissButton \"ÎNCHIDE\"" })
            Assert.Contains(text, first);
        Assert.DoesNotContain("dismissButton", Row(expanded, 2));
        Assert.Contains("[size 20]", Row(expanded, 2));

        var dismissed = d.Run("tap dismissButton");
        Assert.DoesNotContain("Str. Unu 1", dismissed);
        Assert.Contains("row 2:", dismissed);
        var swiped = d.Run("swipe ordersList left 1");
        Assert.DoesNotContain("Str. Doi 2", swiped);
        Assert.Contains("clientAddress \"Str. Trei 3\"", Row(swiped, 1));

        d.Run("tap bidButton");
        var refused = d.Run("swipe ordersList left 1");
        Assert.Contains("toast: Nu puteți renunța la o comandă la care ați participat", refused);
        Assert.Contains("clientAddress \"Str. Trei 3\"", Row(refused, 1));
    }

    // J14: confirmed to this driver → sound, saved order, AcknowledgeConfirmation, offers off, the order opens;
    // a ride cancelled or given to another driver shows it on its row.
    [Fact]
    public async Task J14_ConfirmationOpensTheOrderOthersShowOnTheirRow()
    {
        var dataDir = Directory.CreateTempSubdirectory("pilot-phone-").FullName;
        await using var d = await Driver.StartAsync(dataDir: dataDir);
        var key = d.RegisterAndActivate(Cab);
        await using var other = await Driver.StartAsync(backend: d.Backend);
        var otherKey = other.RegisterAndActivate("CT-13");
        d.Console("ride 44.1800 28.6400 client=Ionescu Str. Mea 1");
        d.Console("ride 44.1800 28.6400 Str. Anulată 2");
        d.Console("ride 44.1800 28.6400 Str. Altuia 3");
        d.WaitForText("row 3:");
        other.WaitForText("row 3:");
        other.Run("tap bidButton 3");
        await Until(d, s => s.FindRide("R3").Bids.Any(b => b.AppKey == otherKey));
        d.Run("tap bidButton 1");
        await Until(d, s => s.FindRide("R1").Bids.Any(b => b.AppKey == key));
        d.Console("tick R1 3");

        var mark = Mark(d);
        d.Console("cancel R2");
        d.Console($"confirm R3 {otherKey}");
        var lost = d.WaitFor(s => s.Contains("clientStatus \"Comandă atribuită altui coleg\"") && s.Contains("clientStatus \"Comandă anulată de dispecerat\""));
        Assert.Contains("item_layout [bg Red]", Row(lost, 2));
        Assert.DoesNotContain("bidButton", Row(lost, 3));
        WaitSince(d, mark, "sound: cancel_ride");

        mark = Mark(d);
        d.Console($"confirm R1 {key}");
        var order = d.WaitForText("toolbar \"Ionescu\" — \"Comandă în curs\"");
        Assert.Contains("order_address_text \"Str. Mea 1\"", order);
        WaitSince(d, mark, "sound: confirm_ride");
        await Until(d, s => s.FindRide("R1").ConfirmationAcknowledged != null && !s.FindDevice(key).Listening);
        using var prefs = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "shared_prefs", "EvnolioPilotApp.json")));
        Assert.Contains("\"Code\":\"R1\"", prefs.RootElement.GetProperty("EvnolioOrdersLog").GetProperty("string").GetString());
    }

    // J15: a ride given to this driver after it dropped it comes back re-created: bid again, confirmed, opened.
    [Fact]
    public async Task J15_RecreatedRideIsBidConfirmedAndOpened()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        d.Console("ride 44.1800 28.6400 client=Ionescu Str. Revenire 1");
        d.WaitForText("Str. Revenire 1");
        d.Run("tap bidButton");
        await Until(d, s => s.FindRide("R1").Bids.Any(b => b.AppKey == key));
        d.Console($"ack R1 {key} no Nu ești primul");
        d.WaitForText("clientStatus \"Nu ești primul\"");
        Assert.Contains("(no rows)", d.Run("tap dismissButton"));

        d.Console($"confirm R1 {key}");
        var order = d.WaitForText("toolbar \"Ionescu\" — \"Comandă în curs\"");
        Assert.Contains("order_address_text \"Str. Revenire 1\"", order);
        await Until(d, s => s.FindRide("R1").ConfirmationAcknowledged != null);
        var journal = string.Join("\n", d.Backend.State.Journal);
        Assert.Matches("AskForConfirmationResending from[^\n]*\n-> notifyRecreateRide R1[^\n]*3 min\n<- SendBid R1[^\n]*repeat", journal);
    }

    // J16: with the app in the background the offer shows as a floating card: a tap opens the app on it (the
    // row grows at the next tick), a long left swipe closes it, PARTICIPĂ bids through LocationUpdatesService.
    [Fact]
    public async Task J16_FloatingCardOpensDismissesAndBids()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        BackgroundCardsOn(d);
        d.Run("home");
        d.Console("ride 44.1800 28.6400 client=Ionescu Str. Card 1");
        var card = d.WaitForText("widget_ride_address \"Str. Card 1\"");
        Assert.Contains("(home screen: the app is not in the foreground)", card);
        Assert.Contains("widget_ride_client_name \"Ionescu\"", card);
        Assert.Contains("widget_ride_distance \"0.98 Km\"", card);
        Assert.DoesNotContain("window overlay", d.Run("tap CardView"));
        d.Console("tick R1 10");
        Assert.Contains("clientAddress \"Str. Card 1\" [size 28]", d.WaitForText("secondsLeft \"10 s\""));

        d.Run("home");
        d.Console("ride 44.1800 28.6400 Str. Card 2");
        d.WaitForText("widget_ride_address \"Str. Card 2\"");
        var swiped = d.Run("swipe CardView left");
        Assert.DoesNotContain("window overlay", swiped);
        Assert.Contains("(home screen: the app is not in the foreground)", swiped);
        Assert.Contains("Str. Card 2", d.Run("open"));

        d.Run("home");
        d.Console("ride 44.1800 28.6400 Str. Card 3");
        d.WaitForText("widget_ride_acceptButton \"PARTICIPĂ\"");
        var bid = d.Run("tap widget_ride_acceptButton");
        Assert.DoesNotContain("window overlay", bid);
        Assert.Contains("ordersList", bid);
        await Until(d, s => s.FindRide("R3").Bids.Any(b => b.AppKey == key && b.Minutes == 3));
        Assert.Contains("Trigger=NotificationBidReceiver", Since(d, 0));
    }

    // J16 mistakes: a short swipe springs back with a hint; without the overlay permission the offer only toasts.
    [Fact]
    public async Task J16_FloatingCardShortSwipeAndNoPermission()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate(Cab);
        BackgroundCardsOn(d);
        d.Run("home");
        d.Console("ride 44.1800 28.6400 Str. Card 1");
        d.WaitForText("widget_ride_address \"Str. Card 1\"");
        var shortSwipe = d.Run("swipe CardView left short");
        Assert.Contains("toast: Trageți mai mult de cursă către stânga dacă vreți să o eliminați de pe ecran", shortSwipe);
        Assert.Contains("widget_ride_address \"Str. Card 1\"", shortSwipe);

        d.Run("overlay denied");
        var mark = Mark(d);
        d.Console("ride 44.1800 28.6400 Str. Card 2");
        WaitSince(d, mark, NoCardPermission);
        Assert.Contains("Str. Card 2", d.Run("open"));
    }

    // J17: the test item shows the test card; with background cards off it asks for them on the home screen.
    [Fact]
    public async Task J17_TestNotificationShowsTheTestCard()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate(Cab);
        Assert.Contains("messageText \"Activați notificările în fundal\"", d.Run("menu testNotification"));
        BackgroundCardsOn(d);
        var card = d.Run("menu testNotification");
        Assert.Contains("window overlay (top)", card);
        Assert.Contains("widget_ride_client_name \"Georgescu\"", card);
        Assert.Contains("widget_ride_address \"Str. Test de test, nr. 2A Bl B44C Sc. A (intr. prin spate)\"", card);
        Assert.Contains("widget_ride_comments \"Observații test\\n\"", card);
        Assert.Contains("widget_ride_acceptButton \"PARTICIPĂ\"", card);
    }

    // J18: the station label follows the backend's station; entering plays the sound and shows the banner;
    // with the peek flag the label opens the queued cabs, refreshed while open.
    [Fact]
    public async Task J18_StationLabelBannerAndQueuedCabs()
    {
        await using var d = await Driver.StartAsync(new Dictionary<string, string> { ["DEVICE_LOCATION"] = "44.1900,28.6200" });
        var key = d.RegisterAndActivate(Cab);
        d.WaitForText("stationText \"Se caută stația...\"");
        Assert.DoesNotContain("window dialog", d.Run("tap stationText"));
        var versions = Count(d, "<- setVersion");
        d.Console($"set {key} cab-station-peek-position true");
        await Until(d, s => s.Journal.Count(l => l.Contains("<- setVersion")) > versions);
        d.WaitForText("stationText \"Se caută stația...\"");

        var mark = Mark(d);
        d.Run("location 44.1735 28.6372");
        var joined = d.WaitForText("stationText \"Gara\"");
        Assert.Contains("stationMessageTitle \"Ai ajuns în zona stației Gara\"", joined);
        WaitSince(d, mark, "sound: station_entry");
        Assert.Equal("Gara", d.State(s => s.Stations.Single(x => x.Id == s.FindDevice(key).StationId).Name));

        var dialog = d.Run("tap stationText");
        Assert.Contains("CustomStationDialog", dialog);
        Assert.Contains("title \"Gara\"", dialog);
        Assert.Contains("transition_text \"Se actualizează situația stației\"", dialog);
        var queue = d.WaitForText($"\\n{Cab} (00:00:", 10);
        Assert.Matches(@"transition_text ""B07 \(\d\d:\d\d:\d\d\)\\n", queue);
        Assert.DoesNotContain("window dialog", d.Run("tap close_button"));
    }

    // J19: fixes move the marker and reach the backend once 5 m from the previous fix, or 30 s after the last
    // reset. The 3 m fix would put the cab in station Gara (250 m around 44.1735, 28.6370): it is not sent.
    [Fact]
    public async Task J19_FixesMoveTheMarkerAndAreSentAfter5mOr30s()
    {
        await using var d = await Driver.StartAsync(new Dictionary<string, string> { ["DEVICE_LOCATION"] = "44.17577,28.6370" });
        var key = d.RegisterAndActivate(Cab);
        await Until(d, s => s.FindDevice(key).Latitude == 44.17577m);
        var reset = Stopwatch.StartNew();
        Assert.Contains($"markers: {Cab} at 44.17577,28.63700", d.Run("screen"));

        Assert.Contains($"markers: {Cab} at 44.17577,28.63700", d.Run("location 44.17574 28.6370"));
        d.Run("location 44.17585 28.6370");
        await Until(d, s => s.FindDevice(key).Latitude == 44.17585m);
        Assert.Contains($"markers: {Cab} at 44.17585,28.63700", d.Run("screen"));
        Assert.DoesNotContain(d.Backend.State.Journal, l => l.Contains("notifyDeviceStationChange"));
        Assert.True(reset.Elapsed < TimeSpan.FromSeconds(29));

        // fixes 1 m apart, one every ~0.5 s: the first sent is the one after the 30 s since the first fix
        for (var i = 0; d.State(s => s.FindDevice(key).Latitude) == 44.17585m; i++)
        {
            Assert.True(reset.Elapsed < TimeSpan.FromSeconds(40), "no fix sent after 30 s\n" + d.Transcript);
            d.Run($"location 44.1758{6 + i % 2} 28.6370");
            Thread.Sleep(300);
        }
        Assert.InRange(reset.Elapsed.TotalSeconds, 29, 36);
    }

    // J20: offline turns the label red and after 7 s shows the connection dialog; 30 s without the hub the server
    // dialog; both close when back online; tapping the label reconnects the hub.
    [Fact]
    public async Task J20_ConnectionWatchDialogsAndReconnect()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        var mark = Mark(d);
        var down = Stopwatch.StartNew();
        Assert.Contains("networkStateText \"INTERNET\" [color Red]", d.Run("network off"));
        await Until(d, s => !s.IsConnected(s.FindDevice(key)));
        WaitSince(d, mark, "sound: option_not_available");
        d.WaitForText("ConnectionDownDialog", 12);
        Assert.True(down.Elapsed > TimeSpan.FromSeconds(7));
        Assert.DoesNotContain("ServerConnectionDownDialog", d.Run("screen"));
        d.WaitForText("ServerConnectionDownDialog", 40);
        Assert.True(down.Elapsed > TimeSpan.FromSeconds(30));

        var label = DateTime.Now.Hour is >= 19 or < 6 ? "White" : "Black";
        Assert.Contains($"networkStateText \"INTERNET\" [color {label}]", d.Run("network on"));
        d.WaitFor(s => !s.Contains("window dialog"), seconds: 12);
        await Until(d, s => s.IsConnected(s.FindDevice(key)));

        var journal = d.Backend.State.Journal.Count;
        d.Run("tap networkStateText");
        await Until(d, s => s.Journal.Skip(journal).SkipWhile(l => !l.StartsWith("<- disconnected")).Any(l => l.StartsWith("<- InitializeConnection from")));
    }

    // J21: the badge counts unread items (the seeded announcement and a message) and opens the messages screen;
    // the reminder repeats every 8 s.
    [Fact]
    public async Task J21_BadgeCountsUnreadOpensMessagesAndReminds()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(Cab);
        WaitSince(d, 0, "toast: Anunțuri noi de la dispecerat");
        d.Console($"msg {key} Treci pe la dispecerat");
        d.WaitForText("showMessages \"Mesaje\" [action view CustomBadgeView \"2\"]");
        var mark = Mark(d);
        WaitSince(d, mark, "sound: chat_reminder", 10);
        var first = Stopwatch.StartNew();
        mark = Mark(d);
        WaitSince(d, mark, "sound: chat_reminder", 10);
        Assert.InRange(first.Elapsed.TotalSeconds, 6.5, 9.5);

        var messages = d.Run("tap showMessages");
        Assert.Contains("toolbar \"Comunicare dispecerat\"", messages);
        Assert.Contains("button_dispatchCommunication \"1 MESAJ NECITIT\"", messages);
        Assert.Contains("row 1: \"", messages);
    }

    // ---- helpers --------------------------------------------------------------------------------------

    /// <summary>Options → "Notifică din fundal" on, back home.</summary>
    private static void BackgroundCardsOn(Driver d)
    {
        d.Run("menu nav_options");
        Assert.Contains("notifications \"Notifică din fundal\" [on]", d.Run("tap notifications"));
        d.Run("back");
        d.WaitForText("ordersList");
    }

    private static int Mark(Driver d) => d.Transcript.Length;

    private static string Since(Driver d, int mark) => d.Transcript.ToString(mark, d.Transcript.Length - mark);

    /// <summary>Waits until the phone has printed the text since the mark (events print once, so the transcript is searched).</summary>
    private static void WaitSince(Driver d, int mark, string text, int seconds = 20) => d.WaitFor(_ => Since(d, mark).Contains(text), seconds: seconds);

    private static int Count(Driver d, string journal) => d.Backend.State.Journal.Count(l => l.Contains(journal));

    private static async Task Until(Driver d, Func<BackendState, bool> condition, int seconds = 10) =>
        Assert.True(await d.Backend.WaitUntilAsync(condition, TimeSpan.FromSeconds(seconds)), "backend condition not met\n" + d.Transcript);

    /// <summary>The lines of row N of the list on the screen.</summary>
    private static string Row(string screen, int n) =>
        Regex.Match(screen, $"row {n}:.*?(?=\n *row \\d+:|\n *NavigationView|$)", RegexOptions.Singleline).Value;

}
