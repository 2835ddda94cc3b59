/*
 * End-to-end tests that drive the phone app through its drawer screens and preference pages. Each
 * test starts its own Driver, sends phone commands through Run and backend commands through
 * Console, and checks the printed screen text, the growing Transcript and the backend State. Each
 * Driver is disposed at the end of its test through await using, so tests share nothing but the
 * home-screen marker. Backend State is read under State.Gate. The private helpers at the end
 * create rides, wait for text printed after a transcript mark, tap the drawer header in bursts and
 * set one sound preference.
 */
using System.Text.RegularExpressions;
using Pilot.Tests.Harness;
using Xunit;

namespace Pilot.Tests;

/// <summary>Issue 15: drawer screens and preferences (J32, J36–J49).</summary>
public class DrawerJobsTests
{
    /// <summary>
    /// View name that appears in the printout whenever the home screen with the offer list is
    /// shown; tests wait for it after a ride is closed.
    /// </summary>
    private const string Home = "ordersList";

    /// <summary>
    /// Seeds the phone's preferences before the first launch so the orders log reads as empty. It
    /// then closes a confirmed ride and checks that a ride message arriving afterwards flags the
    /// ride in the orders history and shows in its chat.
    /// </summary>
    [Fact]
    public async Task J32_OrdersHistoryOpensTheClosedRideWithItsMessages()
    {
        // A log stored as the JSON literal null reads as no saved orders.
        var dataDir = Directory.CreateTempSubdirectory("pilot-phone-").FullName;
        // The preferences folder is created first because File.WriteAllText does not create
        // missing directories.
        Directory.CreateDirectory(Path.Combine(dataDir, "shared_prefs"));
        File.WriteAllText(Path.Combine(dataDir, "shared_prefs", "EvnolioPilotApp.json"), "{ \"EvnolioOrdersLog\": { \"string\": \"null\" } }");
        // dataDir becomes the phone's data folder, so the seeded preferences are already present
        // when the app first starts.
        await using var d = await Driver.StartAsync(dataDir: dataDir);
        var key = d.RegisterAndActivate();
        var empty = d.Run("menu nav_orders");
        Assert.Contains("row 1: \"Nu există nici o comandă salvată pe acest dispozitiv de când s-a schimbat versiunea\"", empty);
        Assert.Contains("Comenzile preluate anterior", d.Run("tap list 1"));
        d.Run("menu arrow_back_button");
        // Ride returns the id the console prints for the new ride; the later confirm and ridemsg
        // commands address the ride by that id.
        var ride = Ride(d, "ride 44.1740 28.6390 client=Vlad Str. Istoric 1");
        d.WaitForText("bidButton");
        d.Run("tap bidButton");
        // The bid has to be on the backend before the console confirms the ride for this key;
        // confirming earlier would have no bid to accept.
        Assert.True(await d.Backend.WaitUntilAsync(s => s.FindRide(ride).Bids.Count == 1));
        d.Console($"confirm {ride} {key}");
        d.WaitForText("order_arrived_button");
        d.Run("tap order_arrived_button");
        // Marking the ride as arrived and then closing it ends the ride, and the app returns to
        // the home screen awaited next.
        d.Run("tap order_close_button");
        d.WaitForText(Home);
        // Records the transcript length so that Until only searches output printed after this
        // point. An older toast with the same text cannot then satisfy the wait.
        var from = d.Transcript.Length;
        d.Console($"ridemsg {ride} Clientul a uitat umbrela");
        Until(d, from, "toast: Mesaj nou în contextul comenzii");
        // The history row is expected to hold a two-digit date and time, the ride address and the
        // new-messages marker, in that order, split by bars.
        Assert.Matches(@"row 1: ""\d\d-\d\d \d\d:\d\d \| Str. Istoric 1 \| MESAJE NOI""", d.Run("menu nav_orders"));
        Assert.Contains("\"Vlad\" — \"Comandă anterioară\"", d.Run("tap list 1"));
        // Opens the collapsed details header of the closed ride and waits until the ride message
        // appears. The message author is shown as the dispatch label, not as the driver.
        var chat = d.WaitFor(s => s.Contains("Clientul a uitat umbrela"), "tap details_panel_header_collapsed");
        Assert.Contains("authorTextView \"Dispecerat\"", chat);
        // Reading the ride under Gate keeps the backend from changing it during the check. A
        // non-null WindowClosed shows that the backend recorded the end of the ride.
        lock (d.Backend.State.Gate) Assert.NotNull(d.Backend.State.FindRide(ride).WindowClosed);
    }

    /// <summary>
    /// The station overview lists stations with device counts. Its filter buttons narrow the list,
    /// and a toolbar tap switches between distance order and alphabetical order and back.
    /// </summary>
    [Fact]
    public async Task J36_StationsOverviewFiltersAndSwitchesSortOnToolbarTap()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate();
        d.WaitForText("stationText \"Gara\"");
        int inGara;
        // The count comes from the backend instead of a fixed number, so the expected label
        // matches however many devices the seed puts at station 1.
        lock (d.Backend.State.Gate) inGara = d.Backend.State.Devices.Count(x => x.StationId == 1);
        var busy = d.WaitFor(s => s.Contains("stations_details_textView \""), "menu nav_station");
        Assert.Contains("\"Situația stațiilor\" — \"în ordinea distanței\"", busy);
        Assert.Contains($"stations_details_textView \"Gara ({inGara})\\n\"", busy);
        // The free-stations view lists names without counts and leaves out Gara, which is the only
        // station holding devices here.
        Assert.Contains("stations_details_textView \"Cazino\\nTomis Mall\\n\"", d.Run("tap stationsViewLiberButton"));
        Assert.Contains($"stations_details_textView \"Gara ({inGara})\\nCazino (0)\\nTomis Mall (0)\\n\"", d.Run("tap stationsViewAll"));
        // Each toolbar tap flips the sort mode; the final tap in this test checks that a second
        // flip restores distance order.
        var byName = d.Run("tap toolbarx");
        Assert.Contains("\"în ordine alfabetică\"", byName);
        Assert.Contains($"stations_details_textView \"Cazino (0)\\nGara ({inGara})\\nTomis Mall (0)\\n\"", byName);
        Assert.Contains("\"în ordinea distanței\"", d.Run("tap toolbarx"));
    }

    /// <summary>
    /// The supervisor drawer item must stay hidden for non-supervisors however often the header is
    /// tapped. For supervisors it must appear after a burst of header taps.
    /// </summary>
    [Fact]
    public async Task J37_SupervisorItemShowsAfterSevenHeaderTapsOnlyForSupervisors()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        d.Run("menu home");
        // Fourteen taps are two full bursts of seven, and none of them may reveal the item before
        // the flag is set.
        for (var i = 0; i < 14; i++) Assert.DoesNotContain("nav_backlog", d.Run("tap nav_header"));
        d.Console($"set {key} supervisor true");
        // the app reloads its state after the change; the driver keeps tapping until the item shows
        Assert.InRange(TapHeaderUntilTheItemShows(d, 60), 1, 60);
        // Going home hides the item again, so the second burst below must reveal it from scratch.
        Assert.DoesNotContain("nav_backlog", d.Run("menu home"));
        Assert.DoesNotContain("nav_backlog", d.Run("menu home"));
        // the count restarts every 4 s, so a burst may need a few more taps than seven, never fewer
        Assert.InRange(TapHeaderUntilTheItemShows(d, 14), 7, 13);
        // The backlog screen loads its entries after opening, so the test waits until the expected
        // entry appears.
        Assert.Contains("AS34T5 - ...", d.WaitFor(s => s.Contains("AS34T5"), "menu nav_backlog"));
    }

    /// <summary>
    /// A penalty added from the console must appear on the supervisor penalties screen, which
    /// splits entries by code across its default, payment and miscellaneous views.
    /// </summary>
    [Fact]
    public async Task J38_SupervisorPenaltiesSplitByCode()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate(flags: "supervisor");
        // Adds a penalty for B12 under code XX; the payment view is then expected to list B12 next
        // to C33.
        d.Console("penalty B12 XX 30 Neplată");
        var penalties = d.WaitFor(s => s.Contains("supervisorPenalties_details_textView \""), "menu nav_supervisor_penalties");
        // The pattern escapes the parentheses and expects a two-digit date and time inside them
        // after the penalty text.
        Assert.Matches(@"supervisorPenalties_details_textView ""D41 - Refuz comandă \(\d\d-\d\d \d\d:\d\d\)\\n""", penalties);
        var payment = d.Run("tap supervisorPaymentButton");
        Assert.Contains("C33\\n", payment);
        Assert.Contains("B12\\n", payment);
        Assert.Matches(@"supervisorPenalties_details_textView ""D40 - Documente expirate \(", d.Run("tap supervisorPenaltiesMiscButton"));
    }

    /// <summary>
    /// Without the overlay permission, the options screen offers a permission entry. Once the
    /// permission is granted, a background card can be switched on and placed, and when it is
    /// switched off the next ride only plays a sound.
    /// </summary>
    [Fact]
    public async Task J39_OverlayPermissionBackgroundCardAndItsPosition()
    {
        // DEVICE_OVERLAY set to denied starts the phone without the overlay permission.
        await using var d = await Driver.StartAsync(new Dictionary<string, string> { ["DEVICE_OVERLAY"] = "denied" });
        d.RegisterAndActivate();
        var options = d.Run("menu nav_options");
        Assert.Contains("Preference permission \"Afișare peste aplicații\"", options);
        Assert.Contains("SwitchPreferenceCompat notifications \"Notifică din fundal\" — \"Pentru a putea folosi funcția", options);
        // Tapping the permission entry is expected to send the system intent for managing the
        // overlay permission for the app's package.
        Assert.Contains("intent: android.settings.action.MANAGE_OVERLAY_PERMISSION package:ro.lannomex.evnolio.pilot", d.Run("tap permission"));
        // The permission is granted while the app is open. It then goes home and is reopened, so
        // the options screen is built again without the permission entry.
        d.Run("overlay allowed");
        d.Run("home");
        var granted = d.Run("open");
        Assert.DoesNotContain("permission", granted);
        Assert.Contains("notifications \"Notifică din fundal\" [off]\n", granted);
        d.Run("tap notifications");
        // Row 2 of the position list is expected to put the background card at the bottom, which
        // the overlay check further down then confirms.
        Assert.Contains("widgetTop \"Poziția notificării în fundal\" — \"Notificarea din fundal se afișează din partea de Jos\"", d.Run("pick widgetTop 2"));
        d.Run("menu action_back");
        d.Run("home");
        Ride(d, "ride 44.1740 28.6390 client=Ana Str. Fundal 1");
        Assert.Contains("widget_ride_client_name \"Ana\"", d.WaitForText("window overlay (bottom)"));
        d.Run("open");
        d.Run("menu nav_options");
        // The second tap turns background notifications off again, so the next ride must open no
        // overlay window.
        Assert.Contains("notifications \"Notifică din fundal\" [off]", d.Run("tap notifications"));
        d.Run("menu action_back");
        d.Run("home");
        var from = d.Transcript.Length;
        Ride(d, "ride 44.1740 28.6390 client=Bob Str. Fundal 2");
        // With the card off, only the free-ride sound marks the new offer, and on reopening a
        // prompt to turn notifications on is shown.
        Until(d, from, "sound: new_ride_no_station");
        Assert.DoesNotContain("window overlay", d.Run("screen"));
        Assert.Contains("messageText \"Activați notificările în fundal\"", d.Run("open"));
    }

    /// <summary>
    /// Turning the map off is stored. Home then shows a plain panel instead of the map, both at
    /// once and after a relaunch.
    /// </summary>
    [Fact]
    public async Task J40_MapSwitchIsStoredAndHomeShowsABlankPanel()
    {
        await using var first = await Driver.StartAsync();
        first.RegisterAndActivate();
        Assert.Contains("MapView", first.Run("screen"));
        first.Run("menu nav_options");
        // Coming back from options must leave exactly one MapView, so returning does not add a
        // second map.
        Assert.Single(Regex.Matches(first.Run("menu action_back"), "MapView"));
        first.Run("menu nav_options");
        Assert.Contains("map \"Afișează harta\" [off]", first.Run("tap map"));
        var home = first.Run("menu action_back");
        // The panel colour follows the night hours: hours 19 to 23 and 0 to 5 give Black, and
        // hours 6 to 18 give White. For example, 18:59 is White and 05:59 is Black.
        var panel = DateTime.Now.Hour is >= 19 or < 6 ? "Black" : "White";
        Assert.Contains($"FrameLayout homeFrameLayout [bg {panel}]", home);
        Assert.DoesNotContain("MapView", home);
        // RelaunchAsync keeps the phone data, so the stored map setting has to survive. Both
        // drivers are disposed when the test ends.
        await using var d = await first.RelaunchAsync();
        Assert.DoesNotContain("MapView", d.WaitForText($"homeFrameLayout [bg {panel}]"));
        Assert.Contains("map \"Afișează harta\" [off]", d.Run("menu nav_options"));
    }

    /// <summary>
    /// The default sort chosen in options decides the order the station overview opens with.
    /// </summary>
    [Fact]
    public async Task J41_DefaultStationSortIsUsedByTheStationsOverview()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate();
        d.Run("menu nav_options");
        // Row 2 of the default-sort list is expected to select the alphabetical option.
        Assert.Contains("stationOverviewDefaultSort \"Situația stațiilor\" — \"Inițial alfabetic\"", d.Run("pick stationOverviewDefaultSort 2"));
        d.Run("menu action_back");
        // Waits for both the details text and the all-stations label, so the overview has finished
        // loading before its title is checked.
        var stations = d.WaitFor(s => s.Contains("stations_details_textView \"") && s.Contains("TOATE"), "menu nav_station");
        Assert.Contains("\"Situația stațiilor\" — \"în ordine alfabetică\"", stations);
        // Gara's count is matched as any single digit, since the number of devices there comes
        // from the seed.
        Assert.Matches(@"stations_details_textView ""Cazino \(0\)\\nGara \(\d\)\\nTomis Mall \(0\)\\n""", d.Run("tap stationsViewAll"));
    }

    /// <summary>
    /// Sounds for offers in a station and for free offers are previewed and saved, and later played
    /// for rides of each kind.
    /// </summary>
    [Fact]
    public async Task J42_RideOfferSoundsArePreviewedSavedAndPlayedForNewOffers()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate();
        // Waiting for the station label makes sure the phone is placed in Gara, which decides
        // whether an offer counts as a station ride or a free ride.
        d.WaitForText("stationText \"Gara\"");
        d.Run("menu nav_options");
        d.Run("tap sounds");
        // Row 11 of the spinner is expected to be the police sound; the preview must play it and
        // the save must confirm it in a toast.
        SetSound(d, "soundinstation", "sound_spinner", 11, "previewSoundButton", "saveSoundButton", "police", "pentru sunetul în stație");
        d.Run("menu action_close_settings");
        SetSound(d, "soundnostation", "sound_spinner", 5, "previewSoundButton", "saveSoundButton", "digital", "pentru sunetul la liber");
        var list = d.Run("menu action_close_settings");
        Assert.Contains("soundinstation \"Sunet în stație\" — \"police\"", list);
        Assert.Contains("soundnostation \"Sunet la liber\" — \"digital\"", list);
        d.Run("menu save");
        d.Run("menu action_back");
        var from = d.Transcript.Length;
        // A ride without a station is a free offer and must play the sound saved for free rides.
        Ride(d, "ride 44.1740 28.6390 client=Ana Str. Liberă 2");
        Until(d, from, "sound: digital");
        from = d.Transcript.Length;
        // station=1 ties this ride to the phone's station, so the station sound is expected
        // instead.
        Ride(d, "ride 44.1736 28.6371 client=Ion station=1 Str. Gării 3");
        Until(d, from, "sound: police");
    }

    /// <summary>
    /// The new-message and reminder sounds are set through the same spinner and buttons. A dispatch
    /// message then plays the first, and later the second.
    /// </summary>
    [Fact]
    public async Task J43_MessageSoundsArePreviewedSavedAndPlayed()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        d.Run("menu nav_options");
        d.Run("tap sounds");
        // Row 4 is expected to be the notification sound and row 3 chat_message_2; both use the
        // message-sound spinner and its buttons.
        SetSound(d, "soundnewmessage", "spinnerSetMessageSound", 4, "previewSetMessageSoundButton", "saveSetMessageSoundButton", "notification", "pentru sunetul de primire a unui mesaj nou");
        d.Run("menu save");
        SetSound(d, "soundreminder", "spinnerSetMessageSound", 3, "previewSetMessageSoundButton", "saveSetMessageSoundButton", "chat_message_2", "pentru sunetul de amintire a existenței unor mesaje necitite");
        Assert.Contains("soundreminder \"Sunet de amintire a existenței unor mesaje necitite\" — \"chat_message_2\"", d.Run("menu save"));
        d.Run("menu save");
        d.Run("menu action_back");
        var from = d.Transcript.Length;
        d.Console($"msg {key} Treceți pe la sediu");
        Until(d, from, "sound: notification");
        // A fresh mark lets the reminder for the still unread message be awaited on its own, with
        // a 15-second limit instead of the default 20.
        from = d.Transcript.Length;
        Until(d, from, "sound: chat_message_2", 15);
    }

    /// <summary>
    /// Permanent night mode and never-night mode each recolour home. Saving with no option chosen
    /// is refused.
    /// </summary>
    [Fact]
    public async Task J44_NightModePermanentOrNeverColoursHomeAndNoneIsRefused()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate();
        Assert.Contains("\"Schimbă automat pe mod noapte (19:00 - 6:00)\"", d.Run("menu nav_options"));
        d.Run("tap nightmode");
        Assert.Contains("autoNightTime \"Schimbă automat pe mod noapte\" [off]", d.Run("tap autoNightTime"));
        // With automatic switching off and no other option picked, saving is refused with a toast
        // and the night-mode options stay open.
        var refused = d.Run("menu top_save_menu");
        Assert.Contains("toast: Alegeți o opțiune din cele existente", refused);
        Assert.Contains("\"Opțiuni\" — \"Mod de noapte\"", refused);
        d.Run("tap permanentNightMode");
        Assert.Contains("nightmode \"Setări mod noapte\" — \"Mod noapte permanent\"", d.Run("menu top_save_menu"));
        var night = d.Run("menu action_back");
        // White network text and the custom style mark night colours; black text and the default
        // style mark day colours.
        Assert.Contains("networkStateText \"INTERNET\" [color White]", night);
        Assert.Contains("custom style", night);
        d.Run("menu nav_options");
        d.Run("tap nightmode");
        d.Run("tap permanentNightMode");
        d.Run("tap doNotUseNightMode");
        Assert.Contains("\"Nu folosești modul de noapte\"", d.Run("menu top_save_menu"));
        var day = d.Run("menu action_back");
        Assert.Contains("networkStateText \"INTERNET\" [color Black]", day);
        Assert.Contains("default style", day);
    }

    /// <summary>
    /// Changed night hours are saved through the slider and used at once by automatic mode.
    /// </summary>
    [Fact]
    public async Task J45_NightModeHoursAreSavedAndUsedInAutomaticMode()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate();
        d.Run("menu nav_options");
        d.Run("tap nightmode");
        // The slider starts at the default window of 6 and 19 within the range 0 to 23.
        Assert.Contains("RangeSlider progressbar [values 6, 19 of 0..23]", d.Run("tap nightModeInterval"));
        // a night window that holds the current hour and the next: from this hour until the hour
        // before it (from 23:00 in the hour after midnight)
        var start = DateTime.Now.Hour == 0 ? 23 : DateTime.Now.Hour;
        var end = start - 1;
        // The slider takes its two values low then high. The test expects the saved window to run
        // from the high value to the low one, as the toast and summary show.
        d.Run($"slide progressbar {end} {start}");
        Assert.Contains($"toast: S-a salvat intervalul {start}:00 - {end}:00 pentru modul de noapte", d.Run("tap saveButton"));
        Assert.Contains($"nightModeInterval \"Interval orar mod noapte\" — \"{start}:00 - {end}:00\"", d.Run("menu save"));
        Assert.Contains($"\"Schimbă automat pe mod noapte ({start}:00 - {end}:00)\"", d.Run("menu top_save_menu"));
        // White network text shows that automatic mode already treats the current hour as night.
        Assert.Contains("networkStateText \"INTERNET\" [color White]", d.Run("menu action_back"));
    }

    /// <summary>
    /// A chosen order text size is previewed and saved, then used for offer rows.
    /// </summary>
    [Fact]
    public async Task J46_OrderTextSizeIsPreviewedSavedAndUsedByOfferRows()
    {
        await using var d = await Driver.StartAsync();
        d.RegisterAndActivate();
        d.Run("menu nav_options");
        d.Run("tap textsize");
        // Row 7 of the size spinner is expected to give size 32 in the preview.
        Assert.Contains("previewInfoText \"Exemplu de text al comenzii\" [size 32]", d.Run("pick textSizesSpinner 7"));
        Assert.Contains("toast: S-a salvat 32 ca și dimensiune pentru textul de comandă", d.Run("tap saveButton"));
        Assert.Contains("textsize \"Dimensiune text\" — \"32\"", d.Run("menu arrow_back_button"));
        d.Run("menu action_back");
        Ride(d, "ride 44.1740 28.6390 client=Mara Str. Mare 5");
        Assert.Contains("clientAddress \"Str. Mare 5\" [size 32]", d.WaitForText("Str. Mare 5"));
        // After the offer row is tapped, its address is expected at size 40 instead of the saved
        // 32.
        Assert.Contains("clientAddress \"Str. Mare 5\" [size 40]", d.Run("tap ordersList 1"));
    }

    /// <summary>
    /// Starting from an empty log, the event log lists the offer and the bid, and an entry opens to
    /// show its details.
    /// </summary>
    [Fact]
    public async Task J47_EventLogListsTheOfferAndBidAndShowsAnEntry()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        Assert.Contains("row 1: \"Nu există evenimente salvate pe acest dispozitiv de când s-a instalat\"", d.Run("menu nav_events"));
        // Tapping the placeholder row keeps the log screen and its title in place.
        Assert.Contains("\"Jurnal\" — \"Evenimente de aplicație\"", d.Run("tap log_entries_list_view 1"));
        d.Run("menu menu_item_close");
        var ride = Ride(d, "ride 44.1740 28.6390 client=Ana Str. Jurnal 7");
        d.WaitForText("bidButton");
        d.Run("tap bidButton");
        // The bid is expected with 3 minutes, which the entry details check again at the end.
        Assert.True(await d.Backend.WaitUntilAsync(s => s.FindRide(ride).Bids.Any(b => b.AppKey == key && b.Minutes == 3)));
        var log = d.Run("menu nav_events");
        // Newest first: the bid entry is row 1 and the offer notification row 2, each stamped with
        // date and seconds.
        Assert.Matches(@"row 1: ""\d\d-\d\d \d\d:\d\d:\d\d - PARTICIPARE""", log);
        Assert.Matches(@"row 2: ""\d\d-\d\d \d\d:\d\d:\d\d - NOTIFICARE CURSĂ""", log);
        var entry = d.Run("tap log_entries_list_view 1");
        Assert.Contains($"log_entry_details_value_text \"{ride}\"", entry);
        Assert.Contains("log_entry_details_content_text \"Minute: 3", entry);
    }

    /// <summary>
    /// The about screen shows the version name and short code the backend stored for this device,
    /// plus the app key and callsign.
    /// </summary>
    [Fact]
    public async Task J48_AboutShowsVersionCodesAndTheBackendDeviceInfo()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        var about = d.WaitFor(s => s.Contains("WebView device_info \""), "menu nav_about");
        // Both device values are read under Gate so they come from one consistent backend state.
        lock (d.Backend.State.Gate)
        {
            var device = d.Backend.State.FindDevice(key);
            Assert.Contains($"appinfo_version \"{device.VersionName}\"", about);
            Assert.Contains($"short_code \"{device.NanoCode}\"", about);
        }
        Assert.Contains($"Cod aplicație: {key}", about);
        Assert.Contains("Indicativ CT-01", about);
        Assert.Contains($"appinfo_app_key \"{key}\"", d.Run("tap appinfo_app_key"));
    }

    /// <summary>
    /// The contact screen shows the tenant details. Before registration it also shows a message
    /// asking the user to register.
    /// </summary>
    [Fact]
    public async Task J49_ContactShowsTheTenantDetailsAndWithoutStateTheRegisterMessage()
    {
        // With the network off no state can load, so the unregistered variant of the screen is
        // shown.
        await using var d = await Driver.StartAsync(new Dictionary<string, string> { ["DEVICE_NETWORK"] = "off" });
        d.WaitForText("Telefonul nu este conectat la internet");
        // The screen is reached from the events menu item while unregistered, and the register
        // message comes before the tenant name.
        Assert.Contains("textViewAddress \"Nu puteți accesa alte funcționalități ale aplicației până nu vă înregistrați\\n\\nNORDWIND SOFTWARE\\n\"", d.Run("menu nav_events"));
        d.Run("menu action_back");
        // The network comes back on and the screen is refreshed by hand before registration.
        d.Run("network on");
        d.Run("menu refresh_menu_action");
        d.RegisterAndActivate();
        var contact = d.Run("menu nav_contact");
        Assert.Contains("textViewAddress \"NORDWIND SOFTWARE\\n\"", contact);
        Assert.Contains("textViewPhoneNumber \"0300 000 001\"", contact);
    }

    /// <summary>Taps the drawer header until the supervisor item shows (at most max taps); returns the taps.</summary>
    private static int TapHeaderUntilTheItemShows(Driver d, int max)
    {
        // Counts the taps that did not show the item, and the +1 adds the tap that did. Example:
        // the item shows on the seventh tap, taps stays at 6 and the result is 7. If all max taps
        // fail, the result is max + 1, which is outside both ranges the callers assert.
        var taps = 0;
        while (taps < max && !d.Run("tap nav_header").Contains("nav_backlog")) taps++;
        return taps + 1;
    }

    /// <summary>Creates a ride at the console; returns its id.</summary>
    private static string Ride(Driver d, string command) => Regex.Match(d.Console(command), @"= ride (\S+)").Groups[1].Value;

    /// <summary>Waits until the phone has printed the text since the transcript mark.</summary>
    private static void Until(Driver d, int mark, string text, int seconds = 20) =>
        d.WaitFor(_ => d.Transcript.ToString().IndexOf(text, mark, StringComparison.Ordinal) >= 0, seconds: seconds);

    /// <summary>Opens a sound setting, picks row N, previews and saves it.</summary>
    private static void SetSound(Driver d, string preference, string spinner, int row, string preview, string save, string sound, string toast)
    {
        // Opens the preference and picks the row. The preview must play the sound, and the save
        // must report it in a toast that ends with the given purpose text.
        d.Run($"tap {preference}");
        d.Run($"pick {spinner} {row}");
        Assert.Contains($"sound: {sound}", d.Run($"tap {preview}"));
        Assert.Contains($"toast: S-a salvat sunetul {sound} {toast}", d.Run($"tap {save}"));
    }
}
