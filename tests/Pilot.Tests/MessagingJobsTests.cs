/*
 * End-to-end tests of dispatch messaging: announcements, the dispatch chat, alerts on other
 * screens, catching up after a network gap and the event-log upload. Each test drives the phone
 * through Run and the backend through Console. The checks cover the printed text and backend
 * State, usually through Backend.WaitUntilAsync, because the backend's records change only after
 * the phone has called it. Since cuts the transcript at a recorded length, so a check sees only
 * output produced after a given action.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Backend;
using Pilot.Tests.Harness;
using Xunit;

namespace Pilot.Tests;

/// <summary>Issue 14: announcements, dispatch chat, alerts while elsewhere, resync on reconnect, event-log upload (J33–J35, J50, J52).</summary>
public class MessagingJobsTests
{
    [Fact]
    public async Task J33_AnnouncementOpenedIsMarkedReadAndItsAudioPlays()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        // The console reply names the new announcement, and the id is taken from it to find its
        // read marks and its audio later.
        var id = Regex.Match(d.Console("announce all audio=true Mesaj vocal important"), @"broadcastAnnouncement (\S+)").Groups[1].Value;
        // Since with start 0 searches the whole transcript for the arrival toast.
        d.WaitFor(_ => Since(d, 0).Contains("toast: Anunț nou:Mesaj vocal important"));

        var list = d.Run("menu showMessages");
        Assert.Contains("Comunicare dispecerat", list);
        Assert.Matches(@"row 1: ""[^""]* - Anunț nou""", list);
        var opened = d.Run("tap listView 1");
        Assert.Contains("messageLabelTextView \"Mesaj vocal important\"", opened);
        // Opening the announcement must record this app key in the announcement's ReadBy on the
        // backend.
        Assert.True(await d.Backend.WaitUntilAsync(s => s.Announcements.Single(a => a.Id == id).ReadBy.ContainsKey(key)));

        var start = d.Transcript.Length;
        d.Run("tap playButton");
        // The audio plays under the announcement id as its sound name; both checks look only at
        // output after the play tap.
        d.WaitFor(_ => Since(d, start).Contains($"sound: {id}") && Since(d, start).Contains("Se redă mesajul..."));
        Assert.Matches(@"row 1: ""[^""]* - Citit""", d.Run("menu menu_action_back"));
    }

    [Fact]
    public async Task J33_TappingTheEmptyPlaceholderDoesNothing()
    {
        // The seed is parsed with JSON comments skipped, its announcements are emptied and it is
        // written to a temporary file, so this backend starts with none.
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), null,
            new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        seed["announcements"] = new JsonArray();
        var seedPath = Path.GetTempFileName();
        File.WriteAllText(seedPath, seed.ToJsonString());
        // The backend reads the seed while it starts, so the temporary file can be deleted right
        // after.
        await using var d = await Driver.StartAsync(backend: await BackendHost.StartAsync(seedPath: seedPath));
        File.Delete(seedPath);
        d.RegisterAndActivate();

        const string placeholder = "row 1: \"Nu există niciun anunț salvat de la activare\"";
        Assert.Contains(placeholder, d.Run("menu showMessages"));
        var tapped = d.Run("tap listView 1");
        Assert.Contains(placeholder, tapped);
        Assert.Contains("toolbar \"Comunicare dispecerat\"", tapped);
        // Tapping the placeholder must leave the list and toolbar unchanged and print no crash.
        Assert.DoesNotContain("crash:", tapped);
    }

    [Fact]
    public async Task J34_DispatchChatLoadsHistorySendsTextAndVoiceAndFollowsReceipts()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        d.Run("menu showMessages");
        d.Console($"msg {key} Bună dimineața");
        d.WaitForText("button_dispatchCommunication \"1 MESAJ NECITIT\"");

        // the backend holds its answers: leaving before the history has loaded is refused
        string early;
        // The two commands run while Gate is held, and the lock is released before the history is
        // awaited, so the history can load afterwards.
        lock (d.Backend.State.Gate)
        {
            d.Run("tap button_dispatchCommunication");
            early = d.Run("menu chat_driver_change_menu_item");
        }
        Assert.Contains("toast: Așteptați să se încarce istoricul mesajelor", early);
        Assert.Contains("chat_listView", early);
        d.WaitForText("contentTextView \"Bună dimineața\"");
        Assert.True(await d.Backend.WaitUntilAsync(s => s.Messages.Single(m => m.Text == "Bună dimineața").FirstRead != null));

        // The first send tap on the empty field must add nothing; otherwise the Single query below
        // would find two driver messages and throw.
        d.Run("tap SendlBtn");
        d.Run("type chat_dispatch_message_edit_text Sunt în drum");
        d.Run("tap SendlBtn");
        Assert.True(await d.Backend.WaitUntilAsync(s => s.Messages.Any(m => m.AppKey == key && m.From == Author.Driver)));
        lock (d.Backend.State.Gate) Assert.Equal("Sunt în drum", d.Backend.State.Messages.Single(m => m.AppKey == key && m.From == Author.Driver).Text);
        d.WaitForText("contentTextView \"Sunt în drum\"");

        // no microphone permission yet: the record button asks for it and closes the chat
        Assert.Contains("PERMITEȚI", d.Run("tap RecBtn"));
        Assert.Contains("permission: asks android.permission.RECORD_AUDIO", d.Run("tap button1"));
        d.Run("allow");
        d.Run("tap button_dispatchCommunication");
        d.WaitForText("contentTextView \"Sunt în drum\"");
        // Holding the record button for 1 second produces a recording ready to send.
        Assert.Contains("Status \"Înregistrare pregătită\"", d.Run("hold RecBtn 1"));
        d.Run("tap SendlBtn");
        // A voice message is stored with Audio set and a fixed text in place of typed words.
        Assert.True(await d.Backend.WaitUntilAsync(s => s.Messages.Any(m => m.AppKey == key && m.From == Author.Driver && m.Audio != null && m.Text == "Înregistrare audio")));

        var start = d.Transcript.Length;
        d.Console($"msg {key} Unde sunteți?");
        // A message that arrives while the chat is open plays the in-chat sound and is marked read
        // on the backend.
        d.WaitFor(_ => Since(d, start).Contains("contentTextView \"Unde sunteți?\"") && Since(d, start).Contains("sound: chat_in_screen"));
        Assert.True(await d.Backend.WaitUntilAsync(s => s.Messages.Single(m => m.Text == "Unde sunteți?").FirstRead != null));

        d.Console($"read {key}");
        // After the console read, two read checkmarks are expected, one for each message the
        // driver sent.
        d.WaitFor(s => Regex.Matches(s, "readCheckmarkViewId").Count == 2);

        // messages missed while offline are fetched by the open chat and receipted
        d.Run("network off");
        d.Console($"msg {key} Pierdut unu");
        d.Console($"msg {key} Pierdut doi");
        d.Run("network on");
        d.WaitFor(s => s.Contains("contentTextView \"Pierdut unu\"") && s.Contains("contentTextView \"Pierdut doi\""));
        Assert.True(await d.Backend.WaitUntilAsync(s => s.Messages.Where(m => m.Text.StartsWith("Pierdut")).All(m => m.FirstRead != null)));
    }

    [Fact]
    public async Task J35_MessagesAnnouncementsAndRideMessagesAlertWhileElsewhere()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        var ride = Regex.Match(d.Console("ride 44.175 28.64 client=Ana Str. Ștefan cel Mare 5"), @"= ride (\S+)").Groups[1].Value;
        d.WaitForText("bidButton");
        d.Run("tap bidButton");
        Assert.True(await d.Backend.WaitUntilAsync(s => s.FindRide(ride).Bids.Count == 1));
        d.Console($"confirm {ride} {key}");
        d.WaitForText("order_close_button");
        // The ride is confirmed and then cancelled on the backend, so closing it brings the app
        // back home with a finished ride to receive messages.
        d.Console($"cancel {ride}");
        d.WaitForText("ANULATĂ");
        d.Run("tap order_close_button");
        d.WaitForText("ordersList");

        var start = d.Transcript.Length;
        // All three kinds are sent while home is shown; the badge below is expected to count 3.
        d.Console($"msg {key} Veniți la sediu");
        d.Console("announce all Mâine e sărbătoare");
        d.Console($"ridemsg {ride} Clientul a sunat din nou");
        var home = d.WaitFor(s => s.Contains("messageText \"Anunț nou\"") && Since(d, start).Contains("toast: Mesaj nou în contextul comenzii"));
        var seen = Since(d, start);
        Assert.Contains("toast: Mesaj nou de la dispecerat: Veniți la sediu", seen);
        Assert.Contains("toast: Anunț nou:Mâine e sărbătoare", seen);
        Assert.Contains("toast: Mesaj nou în contextul comenzii: Clientul a sunat din nou", seen);
        Assert.Contains("sound: chat_message", seen);
        Assert.Contains("sound: bell", seen);
        Assert.Contains("CustomBadgeView \"3\"", home);
        Assert.Contains("| Str. Ștefan cel Mare 5 | MESAJE NOI\"", d.Run("menu nav_orders"));
    }

    [Fact]
    public async Task J52_ReconnectBringsStationMessagesAnnouncementsAndPenaltyInLine()
    {
        // TZ sets the time zone of the phone process for this test.
        await using var d = await Driver.StartAsync(new Dictionary<string, string> { ["TZ"] = "Europe/Bucharest" });
        var key = d.RegisterAndActivate();
        d.WaitForText("stationText \"Gara\"");

        d.Run("network off");
        // While the phone is offline, the backend moves the device to Cazino and queues a message
        // and an announcement; all of them must show after the network returns.
        d.Console($"join {key} Cazino");
        d.Console($"msg {key} Mesaj pierdut");
        d.Console("announce all Anunț pierdut");
        var start = d.Transcript.Length;
        d.Run("network on");
        var home = d.WaitFor(s => Since(d, start).Contains("toast: Anunțuri noi de la dispecerat") && s.Contains("CustomBadgeView \"3\""));
        Assert.Contains("stationText \"Cazino\"", home);
        Assert.Contains("toast: Mesaje noi de la dispecerat", Since(d, start));
        Assert.Contains("sound: bell", Since(d, start));

        d.Run("network off");
        // A penalty added while offline must appear once the connection is back, without a
        // relaunch.
        d.Console($"penalty {key} P2 30 Refuz");
        d.Run("network on");
        d.WaitForText("PENALIZARE ACTIVĂ");
    }

    [Fact]
    public async Task J50_EventLogIsUploadedWithItsHashWhenAsked()
    {
        await using var d = await Driver.StartAsync();
        var key = d.RegisterAndActivate();
        // Creating a ride first puts an offer in the event log, so the uploaded content contains
        // its id.
        var ride = Regex.Match(d.Console("ride 44.175 28.64 client=Ana Str. Mare 1"), @"= ride (\S+)").Groups[1].Value;
        d.WaitForText("bidButton");

        // The console asks the phone to send its event log; the backend stores one upload per
        // request.
        d.Console($"eventlog {key}");
        Assert.True(await d.Backend.WaitUntilAsync(s => s.EventLogs.Any(l => l.AppKey == key)));
        EventLogUpload upload;
        lock (d.Backend.State.Gate) upload = d.Backend.State.EventLogs.Single(l => l.AppKey == key);
        Assert.Contains($"\"Value\":\"{ride}\"", upload.Content);
        // ContentHash must equal the MD5 of the content's UTF-8 bytes as hex; Convert.ToHexString
        // gives uppercase digits, so the stored hash is compared in that form.
        Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(upload.Content))), upload.ContentHash);
    }

    /// <summary>What the phone printed since the given length of the transcript.</summary>
    private static string Since(Driver d, int start) => d.Transcript.ToString(start, d.Transcript.Length - start);
}
