using Backend;
using Pilot.Tests.Harness;
using Xunit;

namespace Pilot.Tests;

/// <summary>Issue 13: the current order (J22–J31), each job driven through the launched app and the dispatcher's console.</summary>
public class CurrentOrderJobsTests
{
    private const string Ride = "T1";

    // J22: the confirmed order shows its details and the countdown (the red toolbar of the last 30 s
    // comes only after at least 2.5 minutes of real time, so it is not waited for here).
    [Fact]
    public async Task ConfirmedOrderShowsDetailsAndCountdown()
    {
        await using var d = await Driver.StartAsync();
        var key = OpenOrder(d);
        var screen = d.Run("screen");
        Assert.Contains("toolbar \"Ion\" — \"Comandă în curs\"", screen);
        Assert.Contains("@color/green_info", screen);
        Assert.Contains("order_address_text \"Str. Mare 10\"", screen);
        Assert.Contains("order_comments_text \"Bloc\\n\"", screen);
        Assert.Equal(key, d.State(s => s.FindRide(Ride).Winner));
        Assert.NotNull(d.State(s => s.FindRide(Ride).ConfirmationAcknowledged));
        d.WaitFor(s => s.Contains("toolbar \"Ion\" — \"2m ") && s.Contains("@color/green_info"), seconds: 20);
    }

    // J23: navigate offers Google Maps or Waze; the one picked gets the coordinates (exact pickup) or the address.
    [Fact]
    public async Task NavigateHandsThePickedAppTheCoordinatesOrTheAddress()
    {
        await using var d = await Driver.StartAsync();
        var key = OpenOrder(d);
        var chooser = d.Run("tap order_navigate_button");
        Assert.Contains("\"Alege navigația\"", chooser);
        Assert.Contains("row 1: \"com.google.android.apps.maps\"", chooser);
        Assert.Contains("row 2: \"com.waze\"", chooser);
        Assert.Contains("intent: android.intent.action.VIEW google.navigation:q=44.1805,28.6352&dir_action=drive package=com.google.android.apps.maps",
            d.Run("pick chooser 1"));

        CloseAfterArrival(d);
        d.Run("menu toggleNotifications");
        d.WaitFor(_ => d.State(s => s.FindDevice(key).Listening));
        OpenOrder(d, "T2", "exact=false", key);
        d.Run("tap order_navigate_button");
        Assert.Contains("intent: android.intent.action.VIEW https://waze.com/ul?q=Str. Mare 10&navigate=yes package=com.waze", d.Run("pick chooser 2"));
    }

    // J24: the arrived button shows only within 100 m of the pickup, and tells the dispatcher.
    [Fact]
    public async Task ArrivedNearThePickupNotifiesTheDispatcher()
    {
        await using var d = await Driver.StartAsync();
        OpenOrder(d);
        d.Run("location 44.1780 28.6330");
        d.WaitFor(s => !s.Contains("order_arrived_button"));
        d.Run("location 44.1804 28.6351");
        d.WaitForText("order_arrived_button \"AM AJUNS\"");
        Assert.DoesNotContain("order_arrived_button", d.Run("tap order_arrived_button"));
        d.WaitFor(_ => d.State(s => s.FindRide(Ride).Arrived) != null);
    }

    // J25: closing asks for the arrival and for unread messages first; then close-window, home, offers off.
    [Fact]
    public async Task CloseNeedsArrivalAndReadMessagesThenGoesHomeWithOffersOff()
    {
        await using var d = await Driver.StartAsync();
        var key = OpenOrder(d);
        var early = d.Run("back");
        Assert.Contains("sound: error_buzz", early);
        Assert.Contains("toast: Întâi notificați clientul că ați ajuns la comandă", early);
        d.Run("tap order_arrived_button");
        d.Console($"ridemsg {Ride} Clientul coboară");
        d.WaitForText("Aveți 1 mesaje noi");
        Assert.Contains("toast: Întâi verificați mesajele necitite", d.Run("menu back_menu_back"));
        Assert.Null(d.State(s => s.FindRide(Ride).WindowClosed));

        d.Run("tap details_panel_header_collapsed");
        d.Run("back");
        var home = d.Run("tap order_close_button");
        Assert.Contains("toolbar \"Indicativ CT-01\" — \"Ocupat\"", home);
        Assert.Contains("toggleNotifications \"Notificări\" [unchecked]", home);
        Assert.NotNull(d.State(s => s.FindRide(Ride).WindowClosed));
        Assert.False(d.State(s => s.FindDevice(key).Listening));
    }

    // J26: asking to reinstate the order sends the request and leaves the ride's window open.
    [Fact]
    public async Task AskToReinstateIsSent()
    {
        await using var d = await Driver.StartAsync();
        OpenOrder(d);
        Assert.Contains("order_reinstate_button \"Cererea de revenire a fost transmisă!\" [disabled]", d.Run("tap order_reinstate_button"));
        Assert.NotNull(d.State(s => s.FindRide(Ride).ReinstateRequested));
        Assert.Null(d.State(s => s.FindRide(Ride).WindowClosed));
        Assert.Equal(RideStatus.Confirmed, d.State(s => s.FindRide(Ride).Status));
    }

    // J27: asking to contact the client; the dispatcher's reply with the number dials it.
    [Fact]
    public async Task ContactTheClientDialsTheNumberTheDispatcherSends()
    {
        await using var d = await Driver.StartAsync();
        var key = RegisterOnline(d);
        // the app re-reads its flags and rebuilds its home screen, which then tells its listening status again
        var homes = d.State(s => s.Journal.Count(l => l.StartsWith("<- UpdateListeningStatus")));
        d.Console($"set {key} phonecall-allowed true");
        d.WaitFor(_ => d.State(s => s.Journal.Count(l => l.StartsWith("<- UpdateListeningStatus"))) > homes);
        OpenOrder(d, key: key);
        d.WaitForText("order_require_client_contact_button \"APELEAZĂ CLIENTUL\"");
        var asked = d.Run("tap order_require_client_contact_button");
        Assert.Contains("\"Cerere de apelare a clientului trimisă, așteptați permisiunea dispeceratului\"", asked);
        Assert.DoesNotContain("order_require_client_contact_button", asked);
        Assert.NotNull(d.State(s => s.FindRide(Ride).ClientContactRequested));
        d.Console($"contact {Ride}");
        d.WaitForText("specialLayout");
        Assert.Contains("intent: android.intent.action.DIAL tel:0722111222", d.Run("tap specialLayout"));
    }

    // J27: without a number the app asks the switchboard for one; none given shows "Nu se poate apela".
    [Fact]
    public async Task ContactWithoutANumberAsksTheSwitchboard()
    {
        await using var d = await Driver.StartAsync();
        var key = OpenOrder(d);
        d.Console($"ridemsg {Ride} Apelați clientul telefonic prin centrală");
        d.WaitForText("Aveți 1 mesaje noi");
        d.Run("tap details_panel_header_collapsed");
        Assert.Contains("\"Nu se poate apela\"", d.WaitFor(s => s.Contains("window dialog"), "tap specialLayout"));
        d.Run("tap button2");
        d.Console($"set {key} proxied-phonecall-allowed true");
        Assert.Contains("intent: android.intent.action.DIAL tel:0722111222", d.WaitFor(s => s.Contains("intent:"), "tap specialLayout"));
    }

    // J28: ride chat: incoming messages (read on opening), typed and recorded messages sent, read receipts, audio played;
    // an empty send does nothing.
    [Fact]
    public async Task RideChatSendsTextAndVoiceAndShowsRepliesAndReceipts()
    {
        await using var d = await Driver.StartAsync();
        var key = RegisterOnline(d);
        // the microphone permission, granted where the app asks for it (the dispatcher chat)
        d.Run("menu showMessages");
        d.Run("tap button_dispatchCommunication");
        d.Run("tap RecBtn");
        d.Run("tap button1");
        d.Run("allow");
        d.Run("back");
        OpenOrder(d, key: key);

        d.Console($"ridemsg {Ride} audio=true Clientul vă așteaptă");
        d.WaitForText("Aveți 1 mesaje noi");
        Assert.Contains("contentTextView \"Clientul vă așteaptă\"", d.Run("tap details_panel_header_collapsed"));
        d.WaitFor(_ => d.State(s => s.Messages.Last().FirstRead) != null);
        var count = d.State(s => s.Messages.Count);
        d.Run("tap imageView4");
        Assert.Equal(count, d.State(s => s.Messages.Count));

        d.Run("type chat_message_text Am ajuns la scara A");
        Assert.Contains("contentTextView \"Am ajuns la scara A\"", d.Run("tap imageView4"));
        Assert.Equal("Am ajuns la scara A", d.State(s => s.Messages.Last(m => m.From == Author.Driver).Text));
        d.Console($"read {key}");
        d.WaitForText("readCheckmarkViewId");

        Assert.Contains("status \"Înregistrare pregătită\"", d.Run("hold imageView3 1"));
        Assert.Contains("contentTextView \"Înregistrare audio\"", d.Run("tap imageView4"));
        Assert.NotNull(d.State(s => s.Messages.Last(m => m.From == Author.Driver).Audio));
        var incoming = d.State(s => s.Messages.First(m => m.From == Author.Dispatch && m.RideId == Ride).Id);
        Assert.Contains($"sound: {incoming}", d.WaitFor(s => s.Contains("sound: "), "tap audioImageViewId 1"));
    }

    // J29: the order cancelled while open: the red screen, "(ANULATĂ)", and closing at once, back to offers.
    [Fact]
    public async Task CancelledOrderTurnsRedAndClosesAtOnce()
    {
        await using var d = await Driver.StartAsync();
        var key = OpenOrder(d);
        d.Console($"cancel {Ride}");
        var cancelled = d.WaitForText("(ANULATĂ)");
        Assert.Contains("toolbar \"Comandă anulată\" — \"ANULATĂ\" [☰] [bg @color/rosu_info", cancelled);
        Assert.DoesNotContain("order_navigate_button", cancelled);
        Assert.Contains("sound: cancel_ride", d.Transcript.ToString());
        Assert.Contains("toggleNotifications \"Notificări\" [checked]", d.Run("tap order_close_button"));
        d.WaitFor(_ => d.State(s => s.FindDevice(key).Listening));
        Assert.NotNull(d.State(s => s.FindRide(Ride).WindowClosed));
    }

    // J30: from the orders history, report a problem with the address; an empty text is refused.
    [Fact]
    public async Task AddressProblemIsReportedFromTheOrdersHistory()
    {
        await using var d = await Driver.StartAsync();
        OpenOrder(d);
        CloseAfterArrival(d);
        d.Run("menu nav_orders");
        d.Run("pick list 1");
        d.Run("tap order_create_address_request_button");
        Assert.Contains("toast: Detaliați problema cu adresa!", d.Run("tap button1"));
        Assert.Empty(d.State(s => s.AddressRequests));

        Assert.Contains("Raportează o problemă cu adresa \\\"Str. Mare 10\\\"", d.Run("tap order_create_address_request_button"));
        d.Run("type EditText Numărul 10 este pe strada din spate");
        Assert.Contains("\"Sesizare în curs de procesare\" [disabled]", d.Run("tap button1"));
        var request = d.State(s => s.AddressRequests.Single());
        Assert.Equal(("Str. Mare 10", Ride, "Indicativ CT-01\nNumărul 10 este pe strada din spate"), (request.AddressName, request.RideIdentifier, request.Details));
    }

    // J31: an order in progress reopens when the app is started again on the same phone.
    [Fact]
    public async Task OrderInProgressReopensAfterARestart()
    {
        await using var d = await Driver.StartAsync();
        OpenOrder(d);
        await using var again = await d.RelaunchAsync();
        var screen = again.WaitForText("order_close_button");
        Assert.Contains("toolbar \"Ion\"", screen);
        Assert.Contains("order_address_text \"Str. Mare 10\"", screen);
        Assert.DoesNotContain(again.State(s => s.Journal), l => l.Contains("notifyRecreateRide"));
    }

    // ---- helpers: a driver's way to an open order ----

    /// <summary>Registers, activates and waits until the phone is online (listening) with its position sent.</summary>
    private static string RegisterOnline(Driver d)
    {
        var key = d.RegisterAndActivate();
        d.Run("location 44.1800 28.6350");
        d.WaitFor(_ => d.State(s => s.FindDevice(key) is { Listening: true, Latitude: 44.18m }));
        return key;
    }

    /// <summary>A ride created near the phone, bid on and confirmed at the console: the order screen is open.</summary>
    private static string OpenOrder(Driver d, string ride = Ride, string options = "", string key = null)
    {
        key ??= RegisterOnline(d);
        d.Console($"ride 44.1805 28.6352 id={ride} client=Ion phone=0722111222 comments=Bloc {options} Str. Mare 10");
        d.WaitForText("bidButton \"PARTICIPĂ\"");
        d.Run("tap bidButton");
        d.WaitFor(_ => d.State(s => s.FindRide(ride).Bids.Count) == 1);
        d.Console($"confirm {ride} {key}");
        d.WaitForText("order_close_button");
        return key;
    }

    /// <summary>Arrived, then closed: back home.</summary>
    private static void CloseAfterArrival(Driver d)
    {
        d.Run("tap order_arrived_button");
        d.Run("tap order_close_button");
        d.WaitForText("ordersList");
    }
}
