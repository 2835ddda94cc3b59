/*
 * End-to-end tests of start-up: which blocking screen or home screen the app picks for network,
 * backend, registration, activation, penalty, location, services and OS version, plus permissions,
 * registration, reactivation and status pushed by the backend. Tests that relaunch keep the Driver
 * in a variable and dispose it in finally, since each Relaunch returns the Driver the test carries
 * on with. Relaunch keeps the phone data and the backend and passes the given device settings to
 * the new launch. The constants are texts or view names whose presence in the printout identifies
 * each screen.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Pilot.Tests.Harness;
using Xunit;

namespace Pilot.Tests;

/// <summary>Issue 11: start and screen choice, permission, registration, activation, penalty, account status (J01–J07, J51, J53, J54).</summary>
public class StartJobsTests
{
    /// <summary>
    /// Each marker is a text or view name the tests wait for to recognise one screen.
    /// </summary>
    private const string NoConnection = "Telefonul nu este conectat la internet";
    private const string NoService = "Serviciul dispeceratului nu răspunde";
    private const string Register = "retryButton";
    private const string Pending = "shortCodeTextView";
    private const string Deactivated = "a fost DEZACTIVAT";
    private const string NoLocation = "Localizarea (GPS) este oprită";
    private const string Home = "ordersList";
    private const string Penalty = "PENALIZARE ACTIVĂ";

    [Fact]
    public async Task J01_StartChoosesTheScreenInGetAppropriateFragmentsOrder()
    {
        // Walks the order in which screens are chosen. Each relaunch adds or removes one
        // condition, and the screen shown tells which condition wins: a penalty, for example, is
        // shown ahead of the GPS-off screen until it is lifted.
        var d = await Driver.StartAsync(Set(("DEVICE_NETWORK", "off")));
        try
        {
            d.WaitForText(NoConnection);
            d = await Relaunch(d);
            var key = d.Register("CT-11", "CT 11 ABC");
            // All three backend URLs point at a port with no listener, so the backend looks down.
            var dead = DeadUrl();
            d = await Relaunch(d, ("PILOT_IDENTITY_URL", dead), ("PILOT_CONNECT_URL", dead), ("PILOT_DEV_API_URL", dead));
            d.WaitForText(NoService);
            d = await Relaunch(d);
            // With the real URLs back, the device is registered but not yet activated, so the
            // pending screen is shown.
            d.WaitForText(Pending);
            d.Console($"activate {key}");
            d = await Relaunch(d, ("DEVICE_NETWORK", "off"));
            d.WaitForText(NoConnection);
            // The penalty is added while the phone shows no connection, so it only appears at the
            // next launch.
            d.Console($"penalty {key} P1 30");
            d = await Relaunch(d, ("DEVICE_GPS", "off"));
            d.WaitForText(Penalty);
            d.Console($"lift {key}");
            // Lifting the penalty switches to the location screen without a relaunch.
            d.WaitForText(NoLocation);
            d = await Relaunch(d, ("DEVICE_PLAY_SERVICES", "no"));
            d.WaitForText("Serviciile Google Play lipsesc");
            // Marking the app as not updated changes the screen at once, and setting it back
            // restores acceptance for the next launch.
            d.Console($"set {key} updated false");
            d.WaitForText("nu mai este acceptată");
            d.Console($"set {key} updated true");
            // SDK 22 is expected to bring up the Android version screen.
            d = await Relaunch(d, ("DEVICE_SDK", "22"));
            d.WaitForText("androidVersionTextView");
            d = await Relaunch(d);
            Assert.Contains("Indicativ CT-11", d.WaitForText(Home));
        }
        finally
        {
            await d.DisposeAsync();
        }
    }

    [Fact]
    public async Task J02_LocationPermissionDeniedToastsAllowedGoesOn()
    {
        // DEVICE_PERMISSIONS set to ask starts the phone without location permission, so the app
        // must request it.
        await using var d = await Driver.StartAsync(Set(("DEVICE_PERMISSIONS", "ask")));
        d.WaitForText("Permite accesul la localizare");
        Assert.Contains("permission: asks android.permission.ACCESS_COARSE_LOCATION, android.permission.ACCESS_FINE_LOCATION", d.Run("tap button"));
        // Denying shows a toast and keeps the permission screen, so the request can be repeated.
        var denied = d.Run("deny");
        Assert.Contains("toast: Nu puteți folosi aplicația fără să oferiți permisiunile necesare", denied);
        Assert.Contains("Permite accesul la localizare", denied);
        d.Run("tap button");
        d.Run("allow");
        d.WaitForText(Register);
    }

    [Fact]
    public async Task J03_RegisterSendsTheLicencesAndStoresTheCodes()
    {
        var d = await Driver.StartAsync();
        try
        {
            d.WaitForText(Register);
            int devices;
            // The device count is taken before the empty submit, so the test can confirm that the
            // refused submit created no device on the backend.
            lock (d.Backend.State.Gate) devices = d.Backend.State.Devices.Count;
            var refused = d.Run("tap retryButton");
            Assert.Contains("toast: Completați datele cerute!", refused);
            Assert.Contains("Button retryButton \"Trimite datele\"\n", refused);
            lock (d.Backend.State.Gate) Assert.Equal(devices, d.Backend.State.Devices.Count);

            var key = d.Register("CT-31", "CT 31 XYZ");
            var device = Device(d, key);
            // Compares both licences in one tuple against what the backend stored.
            Assert.Equal(("CT-31", "CT 31 XYZ"), (device.CabLicense, device.CarLicense));
            d = await Relaunch(d);
            // After a relaunch, the pending screen must show the short code stored at
            // registration.
            Assert.Contains($"shortCodeTextView \"{device.NanoCode}\"", d.WaitForText(Pending));
        }
        finally
        {
            await d.DisposeAsync();
        }
    }

    [Fact]
    public async Task J04_PendingActivationShowsTheCodesAndReQueries()
    {
        await using var d = await Driver.StartAsync();
        var key = d.Register("CT-11", "CT 11 ABC");
        var pending = d.WaitForText(Pending);
        Assert.Contains($"shortCodeTextView \"{Device(d, key).NanoCode}\"", pending);
        // The registration barcode is expected at 760 by 760 pixels and drawn.
        Assert.Contains("ImageView barcodeImage [image 760x760 drawn]", pending);
        Assert.Contains("Atingeți pentru a afișa codul de înregistrare", pending);
        Assert.Contains($"appKeyTextView \"{key}\"", d.Run("tap appKeyTextView"));
        // Re-querying before activation keeps the pending screen.
        Assert.Contains(Pending, d.Run("menu menu_re_query"));
        // Activation with callsign B99 is seen only once a re-query loads it; ReQueryUntil repeats
        // the re-query until home shows.
        d.Console($"activate {key} B99");
        Assert.Contains("Indicativ B99", d.ReQueryUntil(Home));
    }

    [Fact]
    public async Task J05_BlockingScreensReCheckByHandAndWhenTheNetworkReturns()
    {
        // Blocking screens re-check when refreshed by hand, and when the network returns.
        var d = await Driver.StartAsync(Set(("DEVICE_NETWORK", "off")));
        try
        {
            d.WaitForText(NoConnection);
            // A manual refresh while still offline keeps the no-connection screen.
            Assert.Contains(NoConnection, d.Run("menu refresh_menu_action"));
            // Turning the network on is enough to move on to registration, with no refresh.
            d.Run("network on");
            d.WaitForText(Register);
            d.RegisterAndActivate();
            d = await Relaunch(d, ("DEVICE_GPS", "off"));
            d.WaitForText(NoLocation);
            Assert.Contains(NoLocation, d.Run("menu refresh_menu_action"));
            // After GPS is turned on, a refresh is run so the location screen is checked again.
            d.Run("gps on");
            d.Run("menu refresh_menu_action");
            d.WaitForText(Home);
        }
        finally
        {
            await d.DisposeAsync();
        }
    }

    [Fact]
    public async Task J06_PenaltyPushedOrAtStartShowsItAndLiftingReturns()
    {
        // A penalty pushed while running, or found at start, shows its code and time window;
        // lifting it returns home with a sound.
        var d = await Driver.StartAsync();
        try
        {
            var key = d.RegisterAndActivate();
            var from = d.Transcript.Length;
            d.Console($"penalty {key} P7 30 Refuz comandă");
            // The penalty is read from the backend to build the expected text; Start and End must
            // both be set for Value.
            var p = Device(d, key).Penalty;
            var details = "nanoCodeTextView \"P7\"";
            // The window is formatted in the local time zone and culture of the test process.
            var text = $"{Penalty}\\n\\nRefuz comandă\\nactivă de la {p.Start.Value.ToLocalTime().ToShortTimeString()} până la {p.End.Value.ToLocalTime().ToShortTimeString()}";
            Assert.Contains(details, d.WaitForText(text));
            // The slice from the mark makes sure the buzzer belongs to this penalty.
            Assert.Contains("sound: buzzer", d.Transcript.ToString()[from..]);
            Assert.Contains(text, d.Run("menu menu_re_query"));
            d = await Relaunch(d);
            Assert.Contains(details, d.WaitForText(text));
            from = d.Transcript.Length;
            d.Console($"lift {key}");
            d.WaitForText(Home);
            Assert.Contains("sound: confirm_ride", d.Transcript.ToString()[from..]);
        }
        finally
        {
            await d.DisposeAsync();
        }
    }

    // A screen chosen while the app is in the background is put in place when it comes back, under
    // its type name like any other, so a later request for it finds it lower in the stack.
    [Fact]
    public async Task ScreenChosenInTheBackgroundIsFoundByItsTypeName()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        // The app is sent to the background before the penalty arrives; the buzzer shows the push
        // was handled while in the background.
        d.Run("home");
        d.Console($"penalty {key} P7 30 Refuz comandă");
        d.WaitFor(s => s.Contains("sound: buzzer"));
        d.Run("open");
        d.WaitForText(Penalty);
        // About is opened on top of the penalty screen, so a second penalty asks for a screen that
        // is already lower in the stack.
        d.Run("menu nav_about");
        d.Console($"penalty {key} P8 30 Altă penalizare");
        // The second request is refused with a toast and the about screen stays in place.
        var refused = d.WaitFor(s => s.Contains("toast: Nu puteți accesa această funcție pentru că a fost deschisă mai devreme"));
        Assert.Contains("appinfo_version", refused);
    }

    [Fact]
    public async Task J07_ReinitialiseWipesOnlyWhenConfirmed()
    {
        // Reinitialising after deactivation wipes the registration only when the dialog is
        // confirmed.
        await using var d = await Driver.StartAsync();
        var key = d.Register("CT-11", "CT 11 ABC");
        d.Console($"activate {key}");
        d.Console($"deactivate {key} Contract suspendat");
        d.ReQueryUntil(Deactivated);
        Assert.Contains("Confirmați reactivarea", d.Run("tap reinitButton"));
        // button2 dismisses the confirmation and keeps the data, so a re-query still shows the
        // deactivated screen.
        var kept = d.Run("tap button2");
        Assert.DoesNotContain("Confirmați reactivarea", kept);
        d.Run("menu menu_re_query");
        Assert.Contains(Deactivated, d.WaitForText("reinitButton"));
        d.Run("tap reinitButton");
        // button1 confirms, and the registration screen returning shows the stored data was wiped.
        d.Run("tap button1");
        d.WaitForText(Register);
    }

    [Fact]
    public async Task J51_StatusPushedByTheBackendReChoosesTheScreen()
    {
        // A status pushed by the backend changes the screen and the connection without a re-query,
        // and reactivation brings both back.
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        Assert.True(await d.Backend.WaitUntilAsync(s => s.IsConnected(s.FindDevice(key))));
        d.Console($"deactivate {key} Contract suspendat");
        Assert.Contains("reinitButton", d.WaitForText(Deactivated));
        // After deactivation, the backend is expected to see the device disconnect.
        Assert.True(await d.Backend.WaitUntilAsync(s => !s.IsConnected(s.FindDevice(key))));
        d.Run("menu nav_communication");
        d.Run("tap button_dispatchCommunication");
        d.WaitForText("Mesajele sunt disponibile doar după activarea dispozitivului.");
        // with nothing to load, the chat can be left at once, and back returns to the deactivated screen
        var left = d.Run("menu chat_driver_change_menu_item");
        Assert.DoesNotContain("Așteptați să se încarce istoricul mesajelor", left);
        Assert.Contains("button_dispatchCommunication", left);
        // Back from the dispatch screen returns to the deactivated screen, not to home.
        Assert.Contains(Deactivated, d.Run("back"));
        d.Console($"activate {key}");
        d.ReQueryUntil(Home);
        // After reactivation, the device must connect to the backend again.
        Assert.True(await d.Backend.WaitUntilAsync(s => s.IsConnected(s.FindDevice(key))));
    }

    [Fact]
    public async Task J53_VersionAndDeviceInfoReportedOnEachStateLoad()
    {
        // Version and device info are reported on each state load: the version at registration,
        // and extra info when the backend asks for it.
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        var device = Device(d, key);
        // Registration is expected to report version 1.0, code 1 and no extra info.
        Assert.Equal(("1.0", "1"), (device.VersionName, device.VersionCode));
        Assert.Null(device.ExtraInfo);
        var versions = VersionReports(d);
        d.Console($"set {key} extra-info-needed true");
        Assert.True(await d.Backend.WaitUntilAsync(s => s.FindDevice(key).ExtraInfo != null));
        // Extra info is expected as two parts joined by a hyphen, followed by two more parts
        // separated by commas.
        Assert.Matches(@"^.+-.+, .+, .+$", Device(d, key).ExtraInfo);
        // Exactly one more setVersion call in the journal shows that the state reload caused by
        // the flag reported the version again.
        Assert.Equal(versions + 1, VersionReports(d));
    }

    [Fact]
    public async Task J54_BackButtonAndDrawerRules()
    {
        // Back on home only shows a hint. Drawer screens already in the stack are refused, and
        // during an active ride the drawer is refused with a buzzer.
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        Assert.Contains("toast: Folosiți meniul din stânga sus pentru opțiuni suplimentare", d.Run("back"));
        Assert.Contains("appinfo_version", d.Run("menu nav_about"));
        Assert.Contains("textViewPhoneNumber", d.Run("menu nav_contact"));
        // About is already in the stack under contact, so opening it again is refused.
        Assert.Contains("toast: Nu puteți accesa această funcție pentru că a fost deschisă mai devreme", d.Run("menu nav_about"));
        // Back unwinds contact, then about, then returns home.
        Assert.Contains("appinfo_version", d.Run("back"));
        Assert.Contains(Home, d.Run("back"));
        // This console reply is matched by an R followed by digits to get the ride id.
        var ride = Regex.Match(d.Console("ride 44.1790 28.6480 Str. Test 1"), @"ride (R\d+)").Groups[1].Value;
        d.WaitForText("bidButton");
        d.Run("tap bidButton");
        Assert.True(await d.Backend.WaitUntilAsync(s => s.FindRide(ride).Bids.Count == 1));
        d.Console($"confirm {ride} {key}");
        d.WaitForText("Comandă în curs");
        // With a ride in progress, the drawer item is refused with a buzzer and a toast, and the
        // ride screen stays.
        var refused = d.Run("menu nav_about");
        Assert.Contains("sound: buzzer", refused);
        Assert.Contains("toast: Nu puteți folosi alte funcții ale aplicației cât timp aveți o comandă în curs", refused);
        Assert.Contains("Comandă în curs", refused);
    }

    // ---- helpers ------------------------------------------------------------------------------

    private static Dictionary<string, string> Set(params (string Name, string Value)[] settings) =>
        settings.ToDictionary(s => s.Name, s => s.Value);

    /// <summary>The driver quits the app and launches it again: same phone data, same backend.</summary>
    private static Task<Driver> Relaunch(Driver d, params (string, string)[] settings) =>
        d.RelaunchAsync(Set(settings));

    /// <summary>
    /// Reads the device through the driver's State accessor.
    /// </summary>
    private static Backend.Device Device(Driver d, string key) => d.State(s => s.FindDevice(key));

    /// <summary>
    /// Counts the setVersion calls recorded in the backend journal.
    /// </summary>
    private static int VersionReports(Driver d) => d.Backend.State.Journal.Count(l => l.StartsWith("<- setVersion"));

    /// <summary>A loopback address nothing listens on: the backend "down".</summary>
    private static string DeadUrl()
    {
        // Port 0 lets the system pick a free port. The listener is stopped at once, so the
        // returned URL points at a port where nothing is listening.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }
}
