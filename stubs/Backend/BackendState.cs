// Stand-in of the dispatch backend: its in-memory state (devices, stations, rides, messages, tokens, hub connections), seeded from seed.json.
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Evnolio.Mobile.Communications.Common.Services;

namespace Backend;

public enum RideStatus { Bidding, Confirmed, Cancelled, Closed }

/// <summary>Who wrote a message; the values are the app's CorrespondentType numbers.</summary>
public enum Author { Dispatch = 0, Driver = 1, Client = 2 }

public sealed class Penalty
{
    public string Code { get; set; }
    public string Name { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public bool IsActive(DateTime now) => (Start == null || Start <= now) && (End == null || End > now);
}

public sealed class Device
{
    public string AppKey { get; set; }
    public string Password { get; set; }
    public string NanoCode { get; set; }
    public string Tenant { get; set; }
    public int CabId { get; set; }
    public string CabLabel { get; set; }
    public string CabLicense { get; set; }
    public string CarLicense { get; set; }
    public string DriverName { get; set; }
    public bool Activated { get; set; }
    public bool Deactivated { get; set; }
    public string DeactivationReason { get; set; }
    public bool Updated { get; set; } = true;
    public bool Supervisor { get; set; }
    public bool ExtraInfoNeeded { get; set; }
    public bool CabStationPeekTime { get; set; }
    public bool CabStationPeekPosition { get; set; }
    public bool AllowAssignmentObservation { get; set; }
    public bool PhonecallAllowed { get; set; }
    public bool ProxiedPhonecallAllowed { get; set; }
    public Penalty Penalty { get; set; }
    // reported by the app
    public string VersionName { get; set; }
    public string VersionCode { get; set; }
    public string ExtraInfo { get; set; }
    public bool Listening { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public decimal? GpsAccuracy { get; set; }
    public bool IsFromMockProvider { get; set; }
    public DateTime? PositionTime { get; set; }
    // station membership
    public int? StationId { get; set; }
    public DateTime LastStationed { get; set; }
    public DateTime LastStationUpdate { get; set; }
}

public sealed class Station
{
    public int Id { get; set; }
    public string Name { get; set; }
    public decimal CentroidLatitude { get; set; }
    public decimal CentroidLongitude { get; set; }
    /// <summary>Metres; a cab within it (nearest centroid first) is in the station. 0 = never by position.</summary>
    public double Radius { get; set; }
}

public sealed class Bid
{
    public string AppKey { get; set; }
    public short Minutes { get; set; }
    public decimal? Distance { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public DateTime Time { get; set; }
    public bool? Resolution { get; set; }
}

public sealed class Ride
{
    public string Id { get; set; }
    /// <summary>Hub connection of the operator that created it; null = the console.</summary>
    public string Creator { get; set; }
    public string InitiatorType { get; set; }
    public string ClientName { get; set; }
    public string ClientPhone { get; set; }
    public string Address { get; set; }
    public DestinationModel Destination { get; set; }
    public string Comments { get; set; }
    public string Option { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public bool HasExactLocation { get; set; }
    public int? StationId { get; set; }
    public DateTime Created { get; set; }
    public RideStatus Status { get; set; }
    public List<string> Offered { get; } = new();
    public List<DeviceDistanceInfo> Distances { get; } = new();
    public List<Bid> Bids { get; } = new();
    public short? SecondsLeft { get; set; }
    public string Winner { get; set; }
    public DateTime? Confirmed { get; set; }
    public DateTime? ConfirmationAcknowledged { get; set; }
    public DateTime? Arrived { get; set; }
    public DateTime? WindowClosed { get; set; }
    public DateTime? ClientContactRequested { get; set; }
    public DateTime? ReinstateRequested { get; set; }
    public string CancelReason { get; set; }
}

public sealed class Message
{
    public string Id { get; set; }
    /// <summary>The driver whose conversation it is in.</summary>
    public string AppKey { get; set; }
    /// <summary>null = the dispatch conversation, else the ride's chat.</summary>
    public string RideId { get; set; }
    public Author From { get; set; }
    public string Initiator { get; set; }
    public string Text { get; set; }
    public DateTime Inserted { get; set; }
    public DateTime? FirstRead { get; set; }
    public byte[] Audio { get; set; }
}

public sealed class Announcement
{
    public string Id { get; set; }
    /// <summary>null = every driver, else a cab label.</summary>
    public string Destination { get; set; }
    public string Text { get; set; }
    public DateTime Inserted { get; set; }
    public bool AllowsReply { get; set; }
    public byte[] Audio { get; set; }
    public Dictionary<string, DateTime> ReadBy { get; } = new();
}

public sealed class EventLogUpload
{
    public string AppKey { get; set; }
    public string ContentHash { get; set; }
    public string ComputedHash { get; set; }
    public bool HashMatches => string.Equals(ContentHash, ComputedHash, StringComparison.OrdinalIgnoreCase);
    public DateTime UploadTimestamp { get; set; }
    public DateTime Received { get; set; }
    public string Content { get; set; }
}

public sealed class AddressRequestRecord
{
    public string AppKey { get; set; }
    public string AddressName { get; set; }
    public string RequestType { get; set; }
    public string Details { get; set; }
    public string RideIdentifier { get; set; }
    public DateTime Received { get; set; }
}

public sealed class HubClient
{
    public string ConnectionId { get; set; }
    /// <summary>null for operators.</summary>
    public string AppKey { get; set; }
    public AgentType Type { get; set; }
    public DateTime Since { get; set; }
}

/// <summary>
/// Everything the server knows. Read or change it only under <see cref="Gate"/>.
/// <see cref="Journal"/> holds one line per thing the app sent and per message relayed because of it.
/// </summary>
public sealed class BackendState
{
    public const string DispatchName = "Dispecerat";
    public object Gate { get; } = new();
    public string Tenant { get; set; } = "DEV1DEO";
    /// <summary>Password given to registered devices: the one the app sends for every device.</summary>
    public string AppPassword { get; set; } = "YOUR_PASSWORD";
    public List<Device> Devices { get; } = new();
    public List<Station> Stations { get; } = new();
    public List<Ride> Rides { get; } = new();
    public List<Message> Messages { get; } = new();
    public List<Announcement> Announcements { get; } = new();
    public List<EventLogUpload> EventLogs { get; } = new();
    public List<AddressRequestRecord> AddressRequests { get; } = new();
    public Dictionary<string, HubClient> Connections { get; } = new();
    public Dictionary<string, (string AppKey, DateTime Expires)> Tokens { get; } = new();

    private readonly List<string> _journal = new();
    private int _nextMessage = 1, _nextAnnouncement = 1, _nextRide = 1;

    /// <summary>Raised for each journal line (Program.cs prints them).</summary>
    public event Action<string> Line;

    public IReadOnlyList<string> Journal { get { lock (_journal) return _journal.ToList(); } }

    public void Log(string line)
    {
        lock (_journal) _journal.Add(line);
        Line?.Invoke(line);
    }

    // ---- look-ups -------------------------------------------------------------------------

    /// <summary>By app key, else cab label, else nano code (case-insensitive).</summary>
    public Device FindDevice(string name) =>
        string.IsNullOrWhiteSpace(name) ? null :
        Devices.FirstOrDefault(d => string.Equals(d.AppKey, name, StringComparison.OrdinalIgnoreCase))
        ?? Devices.FirstOrDefault(d => string.Equals(d.CabLabel, name, StringComparison.OrdinalIgnoreCase))
        ?? Devices.FirstOrDefault(d => d.NanoCode == name);

    public Station FindStation(string name) =>
        Stations.FirstOrDefault(s => s.Id.ToString() == name)
        ?? Stations.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    public Ride FindRide(string id) => Rides.FirstOrDefault(r => string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));

    public static string Label(Device d) => $"{d.AppKey} ({d.CabLabel})";

    public string NewMessageId() { while (Exists("m-" + _nextMessage)) _nextMessage++; return "m-" + _nextMessage++; }
    public string NewAnnouncementId() { while (Exists("a-" + _nextAnnouncement)) _nextAnnouncement++; return "a-" + _nextAnnouncement++; }
    public string NewRideId() { while (FindRide("R" + _nextRide) != null) _nextRide++; return "R" + _nextRide++; }
    public bool Exists(string messageId) => Messages.Any(m => m.Id == messageId) || Announcements.Any(a => a.Id == messageId);

    public Device Register(string cabLicense, string carLicense)
    {
        var number = 1;
        while (Devices.Any(d => d.AppKey == "DRV" + number)) number++;
        string nano;
        do nano = Random.Shared.Next(10000, 100000).ToString(); while (Devices.Any(d => d.NanoCode == nano));
        var device = new Device
        {
            AppKey = "DRV" + number, Password = AppPassword, NanoCode = nano, Tenant = Tenant,
            CabId = Devices.Count == 0 ? 1 : Devices.Max(d => d.CabId) + 1,
            CabLabel = cabLicense, CabLicense = cabLicense, CarLicense = carLicense,
        };
        Devices.Add(device);
        return device;
    }

    // ---- tokens and connections -----------------------------------------------------------

    public string IssueToken(string appKey, TimeSpan lifetime)
    {
        var token = Guid.NewGuid().ToString("N");
        Tokens[token] = (appKey, DateTime.UtcNow + lifetime);
        return token;
    }

    public Device DeviceForToken(string token) =>
        token != null && Tokens.TryGetValue(token, out var t) && t.Expires > DateTime.UtcNow ? FindDeviceByKey(t.AppKey) : null;

    public Device FindDeviceByKey(string appKey) => Devices.FirstOrDefault(d => d.AppKey == appKey);

    public List<string> ConnectionsOf(string appKey) =>
        Connections.Values.Where(c => c.AppKey == appKey).Select(c => c.ConnectionId).ToList();

    public bool IsConnected(Device d) => Connections.Values.Any(c => c.AppKey == d.AppKey);

    // ---- geometry -------------------------------------------------------------------------

    public static double DistanceMetres(decimal lat1, decimal lon1, decimal lat2, decimal lon2)
    {
        const double r = 6371000;
        double f1 = (double)lat1 * Math.PI / 180, f2 = (double)lat2 * Math.PI / 180;
        double df = f2 - f1, dl = ((double)lon2 - (double)lon1) * Math.PI / 180;
        var a = Math.Sin(df / 2) * Math.Sin(df / 2) + Math.Cos(f1) * Math.Cos(f2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
        return 2 * r * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>A town route is taken as 1.3 times the straight line, driven at 30 km/h.</summary>
    public static (decimal Distance, decimal Seconds) RouteEstimate(double straightMetres)
    {
        var routed = Math.Round(straightMetres * 1.3);
        return ((decimal)routed, (decimal)Math.Round(routed / (30000.0 / 3600)));
    }

    /// <summary>The station whose centroid is nearest among those whose radius holds the point.</summary>
    public Station StationAt(decimal lat, decimal lon) =>
        Stations.Where(s => s.Radius > 0)
            .Select(s => (s, d: DistanceMetres(lat, lon, s.CentroidLatitude, s.CentroidLongitude)))
            .Where(x => x.d <= x.s.Radius).OrderBy(x => x.d).Select(x => x.s).FirstOrDefault();

    // ---- views (what goes over the wire) --------------------------------------------------

    public static string StationTime(Device d, DateTime now) => $"{(int)(now - d.LastStationed).TotalMinutes} min";

    /// <summary>The app's StationedDevice.</summary>
    public object StationedDeviceView(Device d, DateTime now)
    {
        var s = Stations.First(x => x.Id == d.StationId);
        return new
        {
            applicationKey = d.AppKey, cabLabel = d.CabLabel, stationId = s.Id, stationName = s.Name,
            lastStationed = d.LastStationed, lastUpdate = d.LastStationUpdate, stationTime = StationTime(d, now),
        };
    }

    /// <summary>The app's ActivePenalty.</summary>
    public static object PenaltyView(Device d) => new
    {
        appKey = d.AppKey, cabId = d.CabId, cabIdentifier = d.CabLabel,
        code = d.Penalty.Code, name = d.Penalty.Name, start = d.Penalty.Start, end = d.Penalty.End,
    };

    /// <summary>The app's DispatchMessage.</summary>
    public object MessageView(Message m)
    {
        var cab = FindDeviceByKey(m.AppKey)?.CabLabel;
        return new
        {
            id = m.Id,
            recipientType = (int)(m.From == Author.Driver ? Author.Dispatch : Author.Driver),
            recipient = m.From == Author.Driver ? DispatchName : cab,
            initiatorType = (int)m.From,
            initiator = m.Initiator,
            inserted = m.Inserted.ToLocalTime(),
            firstRead = m.FirstRead?.ToLocalTime(),
            textContent = m.Text ?? "",
            hasAudio = m.Audio != null,
        };
    }

    /// <summary>An announcement as the app's DispatchMessage, read state per driver.</summary>
    public static object AnnouncementView(Announcement a, string appKey) => new
    {
        id = a.Id,
        recipientType = (int)Author.Driver,
        recipient = a.Destination,
        initiatorType = (int)Author.Dispatch,
        initiator = DispatchName,
        inserted = a.Inserted.ToLocalTime(),
        firstRead = a.ReadBy.TryGetValue(appKey, out var read) ? read : (DateTime?)null,
        textContent = a.Text ?? "",
        hasAudio = a.Audio != null,
    };

    public bool IsFor(Announcement a, Device d) =>
        string.IsNullOrWhiteSpace(a.Destination) || string.Equals(a.Destination, d.CabLabel, StringComparison.OrdinalIgnoreCase);

    public List<Message> DispatchConversation(string appKey) => Messages.Where(m => m.AppKey == appKey && m.RideId == null).ToList();

    public NotifyReconnectDetails ReconnectDetails(Device d, DateTime now)
    {
        var station = d.StationId == null ? null : Stations.FirstOrDefault(s => s.Id == d.StationId);
        return new NotifyReconnectDetails
        {
            ApplicationKey = d.AppKey,
            CabLabel = d.CabLabel,
            IsCurrentlyActive = d.Activated && !d.Deactivated,
            ActivePenalty = d.Penalty != null && d.Penalty.IsActive(now)
                ? new ActivePenalty { Code = d.Penalty.Code, Name = d.Penalty.Name, Start = d.Penalty.Start, End = d.Penalty.End }
                : null,
            StationedDevice = station == null ? null : new StationedDeviceViewModel
            {
                StationId = station.Id, StationName = station.Name, LastStationed = d.LastStationed,
                LastUpdate = d.LastStationUpdate, IsSupervisor = d.Supervisor, StationTime = StationTime(d, now),
            },
            LastMessageId = DispatchConversation(d.AppKey).LastOrDefault(m => m.From != Author.Driver)?.Id,
            LastAnnouncementId = Announcements.LastOrDefault(a => IsFor(a, d))?.Id,
        };
    }

    public string DeviceInfoHtml(Device d)
    {
        string E(string s) => WebUtility.HtmlEncode(s ?? "-");
        return "<html><body>"
            + $"<h3>Indicativ {E(d.CabLabel)}</h3><p>"
            + $"Cod aplicație: {E(d.AppKey)}<br/>Cod scurt: {E(d.NanoCode)}<br/>Dispecerat: {E(d.Tenant)}<br/>"
            + $"Licență: {E(d.CabLicense)}, mașina {E(d.CarLicense)}<br/>"
            + $"Versiune: {E(d.VersionName)} ({E(d.VersionCode)})<br/>Telefon: {E(d.ExtraInfo)}<br/>"
            + $"Activ: {(d.Activated && !d.Deactivated ? "da" : "nu")}</p></body></html>";
    }

    /// <summary>A short silent WAV (8 kHz, 8-bit mono) for seeded messages that have audio.</summary>
    public static byte[] SilentWav(double seconds = 0.5)
    {
        var samples = (int)(8000 * seconds);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("RIFF"u8.ToArray()); w.Write(36 + samples); w.Write("WAVEfmt "u8.ToArray());
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
        w.Write("data"u8.ToArray()); w.Write(samples); w.Write(Enumerable.Repeat((byte)128, samples).ToArray());
        w.Flush();
        return ms.ToArray();
    }

    // ---- seed -----------------------------------------------------------------------------

    public static BackendState Load(string path)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() }, ReadCommentHandling = JsonCommentHandling.Skip };
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
        var now = DateTime.UtcNow;
        DateTime Ago(double minutes) => now.AddMinutes(-minutes);
        var state = new BackendState
        {
            Tenant = seed.Tenant ?? "DEV1DEO",
            AppPassword = seed.AppPassword ?? "YOUR_PASSWORD",
        };
        state.Stations.AddRange(seed.Stations ?? new());
        foreach (var sd in seed.Devices ?? new())
        {
            var d = sd.Device;
            d.Tenant ??= state.Tenant;
            d.Password ??= state.AppPassword;
            if (d.CabId == 0) d.CabId = state.Devices.Count + 1;
            if (sd.StationedMinutesAgo is double m && d.StationId != null)
            {
                d.LastStationed = Ago(m);
                d.LastStationUpdate = Ago(Math.Min(m, 1));
            }
            else d.StationId = null;
            state.Devices.Add(d);
        }
        foreach (var p in seed.Penalties ?? new())
        {
            state.FindDevice(p.Device).Penalty = new Penalty
            {
                Code = p.Code, Name = p.Name ?? p.Code, Start = Ago(p.StartedMinutesAgo), End = p.EndsInMinutes is double e ? now.AddMinutes(e) : null,
            };
        }
        foreach (var sr in seed.Rides ?? new())
        {
            var r = sr.Ride;
            r.Created = Ago(sr.MinutesAgo);
            if (r.Winner != null)
            {
                r.Offered.Add(r.Winner);
                r.Bids.Add(new Bid { AppKey = r.Winner, Minutes = sr.WinnerMinutes, Time = r.Created.AddSeconds(5) });
                r.Confirmed = r.ConfirmationAcknowledged = r.Created.AddSeconds(20);
            }
            state.Rides.Add(r);
            foreach (var m in sr.Messages ?? new()) state.Messages.Add(state.SeedMessage(m, r.Winner, r, Ago));
        }
        foreach (var m in seed.Messages ?? new()) state.Messages.Add(state.SeedMessage(m, state.FindDevice(m.Device).AppKey, null, Ago));
        state.Messages.Sort((a, b) => a.Inserted.CompareTo(b.Inserted));
        foreach (var m in state.Messages) m.Id = state.NewMessageId();
        foreach (var a in seed.Announcements ?? new())
        {
            state.Announcements.Add(new Announcement
            {
                Id = state.NewAnnouncementId(), Destination = a.Destination, Text = a.Text, Inserted = Ago(a.MinutesAgo),
                AllowsReply = a.AllowsReply, Audio = a.Audio ? SilentWav() : null,
            });
        }
        foreach (var l in seed.EventLogs ?? new())
        {
            var hash = Md5(l.Content ?? "");
            state.EventLogs.Add(new EventLogUpload
            {
                AppKey = state.FindDevice(l.Device).AppKey, Content = l.Content, ContentHash = hash, ComputedHash = hash,
                UploadTimestamp = Ago(l.MinutesAgo), Received = Ago(l.MinutesAgo),
            });
        }
        return state;
    }

    private Message SeedMessage(SeedMessageItem m, string appKey, Ride ride, Func<double, DateTime> ago)
    {
        var device = FindDeviceByKey(appKey);
        return new Message
        {
            AppKey = appKey, RideId = ride?.Id, From = m.From, Text = m.Text, Inserted = ago(m.MinutesAgo),
            FirstRead = m.ReadMinutesAgo is double r ? ago(r) : null, Audio = m.Audio ? SilentWav() : null,
            Initiator = m.From switch { Author.Driver => device?.CabLabel, Author.Client => ride?.ClientName, _ => DispatchName },
        };
    }

    public static string Md5(string content) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(content)));

    private sealed class Seed
    {
        public string Tenant { get; set; }
        public string AppPassword { get; set; }
        public List<Station> Stations { get; set; }
        public List<SeedDevice> Devices { get; set; }
        public List<SeedPenalty> Penalties { get; set; }
        public List<SeedMessageItem> Messages { get; set; }
        public List<SeedAnnouncement> Announcements { get; set; }
        public List<SeedRide> Rides { get; set; }
        public List<SeedEventLog> EventLogs { get; set; }
    }

    private sealed class SeedDevice
    {
        [JsonExtensionData] public Dictionary<string, JsonElement> Rest { get; set; }
        public double? StationedMinutesAgo { get; set; }
        public Device Device => JsonSerializer.Deserialize<Device>(JsonSerializer.Serialize(Rest), new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }

    private sealed class SeedRide
    {
        [JsonExtensionData] public Dictionary<string, JsonElement> Rest { get; set; }
        public double MinutesAgo { get; set; }
        public short WinnerMinutes { get; set; }
        public List<SeedMessageItem> Messages { get; set; }
        public Ride Ride => JsonSerializer.Deserialize<Ride>(JsonSerializer.Serialize(Rest), new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } });
    }

    private sealed class SeedPenalty
    {
        public string Device { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public double StartedMinutesAgo { get; set; }
        public double? EndsInMinutes { get; set; }
    }

    private sealed class SeedMessageItem
    {
        public string Device { get; set; }
        public Author From { get; set; }
        public string Text { get; set; }
        public double MinutesAgo { get; set; }
        public double? ReadMinutesAgo { get; set; }
        public bool Audio { get; set; }
    }

    private sealed class SeedAnnouncement
    {
        public string Destination { get; set; }
        public string Text { get; set; }
        public double MinutesAgo { get; set; }
        public bool AllowsReply { get; set; }
        public bool Audio { get; set; }
    }

    private sealed class SeedEventLog
    {
        public string Device { get; set; }
        public string Content { get; set; }
        public double MinutesAgo { get; set; }
    }
}
