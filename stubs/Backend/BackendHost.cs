// Stand-in of the dispatch backend: the host (identity, registration, REST API, hub) started by Program.cs and by the tests.
using System.ComponentModel.DataAnnotations;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Evnolio.Mobile.Communications.Common.Models.Api.Rides.Requests;

namespace Backend;

/// <summary>
/// One loopback address serves the identity server, the registration server and the tenant API with the hub.
/// Several hosts may run in one process: nothing here is static.
/// </summary>
public sealed class BackendHost : IAsyncDisposable
{
    /// <summary>
    /// Runs an ASP.NET Core app that stands in for the dispatch backend of a driver app. It serves
    /// an OpenID-style discovery document and a password-grant token endpoint, open driver
    /// registration, a bearer-token REST API, and a SignalR hub at /devices-hub. All data lives in
    /// one BackendState instance shared by the handlers, the hub and the State property. Every API
    /// handler runs through Own, which maps the bearer token to a device and runs the handler under
    /// State.Gate, so handlers touch the shared state one at a time. StartAsync must come first;
    /// callers then drive the dispatcher through Console, poll with WaitUntilAsync, and dispose to
    /// stop.
    /// </summary>
    public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
    /// <summary>
    /// Owned by this host: DisposeAsync stops it and then disposes it.
    /// </summary>
    private readonly WebApplication _app;

    /// <summary>
    /// Only StartAsync calls this, once the app has started; State and Dispatcher come from the
    /// container, so they are the same singleton instances the route handlers were given.
    /// </summary>
    private BackendHost(WebApplication app, string url)
    {
        _app = app;
        Url = url;
        State = app.Services.GetRequiredService<BackendState>();
        Dispatcher = app.Services.GetRequiredService<DispatcherConsole>();
    }

    /// <summary>The address actually bound, e.g. http://127.0.0.1:41873 (no trailing slash).</summary>
    public string Url { get; }
    /// <summary>
    /// Handlers change this state only while holding State.Gate, so readers outside them should
    /// take the same lock, as WaitUntilAsync does.
    /// </summary>
    public BackendState State { get; }
    public DispatcherConsole Dispatcher { get; }

    /// <summary>Starts on <paramref name="url"/> (port 0 = a free port), seeded from seed.json beside this assembly unless told otherwise.</summary>
    public static async Task<BackendHost> StartAsync(string url = "http://127.0.0.1:0", string seedPath = null)
    {
        // The assembly's folder serves both as the default place for seed.json and as the content
        // root, so the working directory does not matter.
        var folder = Path.GetDirectoryName(typeof(BackendHost).Assembly.Location);
        // The state is built once here and registered below as an instance singleton, which is why
        // MapIdentity and MapApi can take it directly.
        var state = BackendState.Load(seedPath ?? Path.Combine(folder, "seed.json"));
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(BackendHost).Assembly.GetName().Name, ContentRootPath = folder, EnvironmentName = "Production",
        });
        // Framework logging is silenced; the backend's own messages go through state.Log.
        builder.Logging.ClearProviders();
        // With port 0, Kestrel picks a free port, and the real address is read back from app.Urls
        // after start.
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(state);
        builder.Services.AddSingleton<DispatcherConsole>();
        builder.Services.AddSignalR();
        var app = builder.Build();
        MapIdentity(app, state);
        MapApi(app, state, app.Services.GetRequiredService<DispatcherConsole>());
        app.MapHub<DispatchHub>("/devices-hub");
        await app.StartAsync();
        return new BackendHost(app, app.Urls.First().TrimEnd('/'));
    }

    /// <summary>Runs one dispatcher-console command; returns what it printed.</summary>
    public string Console(string commandLine) => Dispatcher.Run(commandLine);

    /// <summary>Waits until the condition (checked under the state lock) holds; false on timeout.</summary>
    public async Task<bool> WaitUntilAsync(Func<BackendState, bool> condition, TimeSpan? timeout = null)
    {
        // The default timeout is 10 seconds, and the condition is polled every 20 ms.
        var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
        while (true)
        {
            // The condition is checked before the deadline, so it is always tried at least once,
            // even with a zero timeout, and a condition that holds at the deadline still returns
            // true.
            lock (State.Gate) if (condition(State)) return true;
            if (DateTime.UtcNow > end) return false;
            await Task.Delay(20);
        }
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    /// <summary>
    /// The app is stopped before it is disposed, so the server stops serving and the hub
    /// connections end before the service provider goes away.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    // ---- identity and registration ------------------------------------------------------------

    private static void MapIdentity(WebApplication app, BackendState state)
    {
        // IdentityModel wants the issuer equal to the authority the app names, and every endpoint on its scheme, host and port.
        app.MapGet("/.well-known/openid-configuration", (HttpRequest r) =>
        {
            var issuer = $"{r.Scheme}://{r.Host}";
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["token_endpoint"] = issuer + "/connect/token",
                ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
                ["grant_types_supported"] = new[] { "password" },
                ["scopes_supported"] = new[] { "customAPI" },
            });
        });
        // An empty key set is published: this host checks tokens itself, through DeviceForToken in
        // Own.
        app.MapGet("/.well-known/openid-configuration/jwks", () => Results.Json(new { keys = Array.Empty<object>() }));

        // Password grant: username = app key. Refused for a device the dispatcher has not activated yet: the app shows its
        // pending-activation screen with the nano code only when it has no API address (no token, so no tenant); a verify
        // answer without the key would mark it deactivated, a blank one "no service".
        app.MapPost("/connect/token", async (HttpRequest r) =>
        {
            // A body that is not a form gets 400 invalid_request; a missing grant_type is not
            // equal to "password", so it gets unsupported_grant_type.
            if (!r.HasFormContentType) return TokenError("invalid_request", "form body expected");
            var form = await r.ReadFormAsync();
            if (form["grant_type"] != "password") return TokenError("unsupported_grant_type", null);
            string user = form["username"], password = form["password"];
            lock (state.Gate)
            {
                // The device lookup and the activation check happen under Gate, so a dispatcher
                // activation can't land halfway through them.
                var d = state.FindDeviceByKey(user);
                // An unknown key and a wrong password get the same answer.
                if (d == null || d.Password != password) return TokenError("invalid_grant", "unknown user or wrong password");
                // This check follows the password check, so only a caller with the right password
                // learns that the device is still pending.
                if (!d.Activated) return TokenError("invalid_grant", "device not activated yet");
                // A missing scope field gives an empty string, which the answer turns into
                // "customAPI"; any other scope is echoed back. expires_in is 3600, taken from
                // TokenLifetime.
                var scope = form["scope"].ToString();
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = state.IssueToken(d.AppKey, TokenLifetime),
                    ["expires_in"] = (int)TokenLifetime.TotalSeconds,
                    ["token_type"] = "Bearer",
                    ["scope"] = scope.Length == 0 ? "customAPI" : scope,
                });
            }
        });

        // Read as raw text and cached by the app if not blank: errors have empty bodies.
        app.MapGet("/users/{appKey}/tenant", (string appKey, HttpRequest r) => Own(state, r, appKey, d => Results.Text(d.Tenant, "text/plain")));

        // Registration needs no token. Data-annotation failures come back as a validation problem,
        // grouped by the first member name of each error (a blank key when there is none); for
        // example, two errors on CabLicense become one entry holding two messages.
        app.MapPost("/devices/drivers/register", (DriverRegisterRequestModel model) =>
        {
            var errors = new List<ValidationResult>();
            if (model == null || !Validator.TryValidateObject(model, new ValidationContext(model), errors, validateAllProperties: true))
            {
                return Results.ValidationProblem(errors.GroupBy(e => e.MemberNames.FirstOrDefault() ?? "")
                    .ToDictionary(g => g.Key, g => g.Select(e => e.ErrorMessage).ToArray()));
            }
            Device d;
            // Register runs under Gate with the trimmed licenses. The log marks the new device as
            // pending, so the token endpoint refuses it until it is activated.
            lock (state.Gate) d = state.Register(model.CabLicense.Trim(), model.CarLicense.Trim());
            state.Log($"<- register cab {d.CabLicense}, car {d.CarLicense}: {d.AppKey} (nano {d.NanoCode}), pending activation");
            // The app key and password returned here are the username and password that
            // /connect/token expects.
            return Results.Json(new DriverRegisterResponseModel { AppKey = d.AppKey, Password = d.Password, NanoCode = d.NanoCode });
        });
    }

    /// <summary>
    /// Every token error is a 400 in OAuth style; error_description is left out when description is
    /// null, as for unsupported_grant_type.
    /// </summary>
    private static IResult TokenError(string error, string description) =>
        Results.Json(description == null ? new Dictionary<string, string> { ["error"] = error }
            : new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: 400);

    // ---- the tenant API ----------------------------------------------------------------------

    private sealed record MessageIdList(List<string> Messages);

    private static void MapApi(WebApplication app, BackendState state, DispatcherConsole dispatcher)
    {
        IResult Text(string s) => Results.Text(s, "text/plain");
        // Flags are the plain text "true" or "false", not JSON.
        IResult Flag(bool b) => Text(b ? "true" : "false");
        // This is called inside Own, so the outbox lines reach the state log while Gate is still
        // held, before the response is sent.
        IResult Logged(Outbox o, IResult result)
        {
            foreach (var line in o.Lines) state.Log(line);
            return result;
        }

        // Both values are stored exactly as given in the path, without parsing.
        app.MapPut("/device-auths/{appKey}/setVersion/{versionName}/{versionCode}", (string appKey, string versionName, string versionCode, HttpRequest r) => Own(state, r, appKey, d =>
        {
            d.VersionName = versionName;
            d.VersionCode = versionCode;
            state.Log($"<- setVersion from {BackendState.Label(d)}: {versionName} ({versionCode})");
            return Results.Ok();
        }));
        // The model name may hold a '/', so the last two segments are the OS version and the carrier.
        app.MapPut("/device-auths/{appKey}/setExtraInfo/{**info}", (string appKey, string info, HttpRequest r) => Own(state, r, appKey, d =>
        {
            // A null tail becomes "", which splits into one part and gets 400. "X1/Lite/13/Net"
            // splits into four parts; the first two are joined back into the model, giving
            // "X1/Lite, 13, Net".
            var parts = (info ?? "").Split('/');
            if (parts.Length < 3) return Results.BadRequest();
            d.ExtraInfo = $"{string.Join("/", parts[..^2])}, {parts[^2]}, {parts[^1]}";
            // Once this is cleared, the extra-info-needed flag answers false.
            d.ExtraInfoNeeded = false;
            state.Log($"<- setExtraInfo from {BackendState.Label(d)}: {d.ExtraInfo}");
            return Results.Ok();
        }));
        // Raw text: the app key when active; "NOT-UPDATED"; else the deactivation reason (never blank: blank means "no service").
        app.MapGet("/device-auths/verify/{appKey}", (string appKey, HttpRequest r) => Own(state, r, appKey, d => Text(
            d.Deactivated ? d.DeactivationReason ?? "Dezactivat" : !d.Activated ? "NOT-ACTIVATED" : !d.Updated ? "NOT-UPDATED" : d.AppKey)));
        // A device without a cab label gets empty text rather than an error.
        app.MapGet("/device-auths/cab-label/{appKey}", (string appKey, HttpRequest r) => Own(state, r, appKey, d => Text(d.CabLabel ?? "")));
        // Each entry becomes GET /device-auths/{name}/{appKey} and answers with the named device
        // property as a flag.
        var flags = new Dictionary<string, Func<Device, bool>>
        {
            ["extra-info-needed"] = d => d.ExtraInfoNeeded,
            ["cab-station-peek-time"] = d => d.CabStationPeekTime,
            ["cab-station-peek-position"] = d => d.CabStationPeekPosition,
            ["allow-assignment-observation"] = d => d.AllowAssignmentObservation,
            ["phonecall-allowed"] = d => d.PhonecallAllowed,
            ["proxied-phonecall-allowed"] = d => d.ProxiedPhonecallAllowed,
            ["is-supervisor"] = d => d.Supervisor,
        };
        // The doubled braces leave a literal {appKey} route parameter, e.g.
        // /device-auths/is-supervisor/{appKey}; foreach gives each lambda its own flag variable,
        // so each route reads its own property.
        foreach (var (name, flag) in flags)
            app.MapGet($"/device-auths/{name}/{{appKey}}", (string appKey, HttpRequest r) => Own(state, r, appKey, d => Flag(flag(d))));

        // The active penalty as the app's ActivePenalty, or JSON null.
        app.MapGet("/realtime-device-management/penalties/{appKey}", (string appKey, HttpRequest r) => Own(state, r, appKey, d =>
            d.Penalty != null && d.Penalty.IsActive(DateTime.UtcNow) ? Results.Json(BackendState.PenaltyView(d)) : Results.Text("null", "application/json")));
        // Supervisors' list: each value is itself the JSON text of an ActivePenalty.
        app.MapGet("/realtime-device-management/penalties", (HttpRequest r) => Own(state, r, null, d =>
        {
            // Own is given no key, so any valid token gets this far; only supervisors get the
            // list, and everyone else gets 403.
            if (!d.Supervisor) return Results.StatusCode(403);
            // One timestamp serves as the activity filter and as both returned timestamps, so they
            // agree.
            var now = DateTime.UtcNow;
            // Each penalty is serialized on its own with web defaults (camelCase), so values is a
            // list of JSON strings, not a list of objects.
            var values = state.Devices.Where(x => x.Penalty != null && x.Penalty.IsActive(now))
                .Select(x => System.Text.Json.JsonSerializer.Serialize(BackendState.PenaltyView(x), new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)))
                .ToList();
            return Results.Json(new { serverTimestamp = now, cacheTimestamp = now, values });
        }));

        // The MD5 of the content (an empty string when there is none) is stored next to the hash
        // the app claimed, so a mismatch can be seen later.
        app.MapPost("/application-event-logs/{appKey}", (string appKey, AppEventLog log, HttpRequest r) => Own(state, r, appKey, d =>
        {
            var upload = new EventLogUpload
            {
                AppKey = d.AppKey, ContentHash = log.ContentHash, ComputedHash = BackendState.Md5(log.Content ?? ""),
                UploadTimestamp = log.UploadTimestamp, Received = DateTime.UtcNow, Content = log.Content,
            };
            // The upload is stored and answered with 200 whether or not the hashes match; only the
            // log line tells them apart.
            state.EventLogs.Add(upload);
            state.Log($"<- event log from {BackendState.Label(d)}: {upload.Content?.Length ?? 0} chars, hash {(upload.HashMatches ? "ok" : "mismatch")} {upload.ContentHash}");
            return Results.Ok();
        }));

        // stations
        app.MapGet("/realtime-device-management/stations/geo", (HttpRequest r) => Own(state, r, null, d =>
            Results.Json(state.Stations.Select(s => new { id = s.Id, name = s.Name, centroidLatitude = s.CentroidLatitude, centroidLongitude = s.CentroidLongitude }))));
        // Only devices with a station appear, each built with the same timestamp.
        app.MapGet("/realtime-device-management/network/stationed-devices", (HttpRequest r) => Own(state, r, null, d =>
        {
            var now = DateTime.UtcNow;
            return Results.Json(state.Devices.Where(x => x.StationId != null).Select(x => state.StationedDeviceView(x, now)).ToList());
        }));
        // The int constraint means a non-numeric segment matches no route. An unknown station
        // gives 404, while a known station with no devices gives an empty array.
        app.MapGet("/realtime-device-management/network/stationed-devices-info/{stationId:int}", (int stationId, HttpRequest r) => Own(state, r, null, d =>
            state.Stations.Any(s => s.Id == stationId)
                ? Results.Json(state.Devices.Where(x => x.StationId == stationId).Select(x => new { applicationKey = x.AppKey, cabLabel = x.CabLabel, lastStationed = x.LastStationed }))
                : Results.NotFound()));

        // dispatch messages and announcements, all or after the last id the app knows
        IResult DispatchMessages(HttpRequest r, string lastId) => Own(state, r, null, d =>
            Results.Json(After(state.DispatchConversation(d.AppKey), m => m.Id, lastId).Select(state.MessageView)));
        // Without a last id, the app gets the device's whole dispatch conversation.
        app.MapGet("/dispatch-messages/driver", (HttpRequest r) => DispatchMessages(r, null));
        app.MapGet("/dispatch-messages/driver/{lastId}", (string lastId, HttpRequest r) => DispatchMessages(r, lastId));
        // The list is filtered to this device before After looks for lastId, so the id is searched
        // only among the announcements the device can see.
        IResult Announcements(HttpRequest r, string lastId) => Own(state, r, null, d =>
            Results.Json(After(state.Announcements.Where(a => state.IsFor(a, d)).ToList(), a => a.Id, lastId).Select(a => BackendState.AnnouncementView(a, d.AppKey))));
        app.MapGet("/dispatch-anouncements/driver", (HttpRequest r) => Announcements(r, null));
        app.MapGet("/dispatch-anouncements/driver/{lastId}", (string lastId, HttpRequest r) => Announcements(r, lastId));
        // The device's own dispatch message is tried first, then an announcement meant for it;
        // whatever matches is served as audio/wav, and anything else gets 404.
        app.MapGet("/dispatch-messages/audio/{messageId}", (string messageId, HttpRequest r) => Own(state, r, null, d =>
        {
            var audio = state.Messages.FirstOrDefault(m => m.Id == messageId && m.AppKey == d.AppKey)?.Audio
                ?? state.Announcements.FirstOrDefault(a => a.Id == messageId && state.IsFor(a, d))?.Audio;
            return audio == null ? Results.NotFound() : Results.Bytes(audio, "audio/wav");
        }));
        // The form is read before Own, because Own runs its callback synchronously under the lock.
        // As a result, a message without text gets 400 before the token is even checked.
        app.MapPost("/dispatch-messages/driver", async (HttpRequest r) =>
        {
            var (text, audio) = await ReadMessageForm(r);
            return text == null ? Results.BadRequest() : Own(state, r, null, d =>
            {
                var o = new Outbox();
                // A null ride id puts the message in the device's dispatch conversation instead of
                // a ride's.
                return Logged(o, Results.Json(dispatcher.ReceiveDriverMessage(d, null, text, audio, o)));
            });
        });
        app.MapPost("/dispatch-messages-read-receipts/driver", (MessageIdList body, HttpRequest r) => Own(state, r, null, d =>
        {
            var o = new Outbox();
            dispatcher.ReceiveReadReceipts(d, body.Messages, o);
            return Logged(o, Results.Ok());
        }));
        // Which of the driver's own messages the dispatcher has read.
        app.MapPost("/dispatch-messages-read-receipts/driver/queries", (MessageIdList body, HttpRequest r) => Own(state, r, null, d =>
        {
            // A missing list counts as empty. Only messages written by this driver, already read
            // by the dispatcher and asked about, come back, as a list of ids.
            var ids = body.Messages ?? new();
            return Results.Json(state.Messages.Where(m => m.AppKey == d.AppKey && m.From == Author.Driver && m.FirstRead != null && ids.Contains(m.Id)).Select(m => m.Id).ToList());
        }));

        // rides
        IResult RideCall(HttpRequest r, string rideId, Func<Device, Ride, IResult> f) => Own(state, r, null, d =>
            state.FindRide(rideId) is { } ride ? f(d, ride) : Results.NotFound());
        // The ride must exist (otherwise 404), and only this device's messages on it are returned,
        // after lastId as above.
        IResult RideMessages(HttpRequest r, string rideId, string lastId) => RideCall(r, rideId, (d, ride) =>
            Results.Json(After(state.Messages.Where(m => m.RideId == ride.Id && m.AppKey == d.AppKey).ToList(), m => m.Id, lastId).Select(state.MessageView)));
        app.MapGet("/ride-messages/{rideId}/driver", (string rideId, HttpRequest r) => RideMessages(r, rideId, null));
        app.MapGet("/ride-messages/{rideId}/driver/{lastId}", (string rideId, string lastId, HttpRequest r) => RideMessages(r, rideId, lastId));
        // The audio must belong to both this ride and this device; otherwise the answer is 404.
        app.MapGet("/ride-messages/{rideId}/audio/{messageId}", (string rideId, string messageId, HttpRequest r) => RideCall(r, rideId, (d, ride) =>
            state.Messages.FirstOrDefault(m => m.Id == messageId && m.RideId == ride.Id && m.AppKey == d.AppKey)?.Audio is { } audio
                ? Results.Bytes(audio, "audio/wav") : Results.NotFound()));
        // Same order as the dispatch route: read the form, reject missing text, then check the
        // token and the ride.
        app.MapPost("/ride-messages/{rideId}/driver", async (string rideId, HttpRequest r) =>
        {
            var (text, audio) = await ReadMessageForm(r);
            return text == null ? Results.BadRequest() : RideCall(r, rideId, (d, ride) =>
            {
                var o = new Outbox();
                return Logged(o, Results.Json(dispatcher.ReceiveDriverMessage(d, ride.Id, text, audio, o)));
            });
        });
        // WindowClosed is stamped for any caller with a valid token; the status changes to Closed
        // only when the ride is Confirmed and the caller is its winner.
        app.MapPost("/ride-messages/{rideId}/driver/close-window", (string rideId, HttpRequest r) => RideCall(r, rideId, (d, ride) =>
        {
            ride.WindowClosed = DateTime.UtcNow;
            state.Log($"<- close-window {ride.Id} from {BackendState.Label(d)}");
            if (ride.Status == RideStatus.Confirmed && ride.Winner == d.AppKey)
            {
                ride.Status = RideStatus.Closed;
                state.Log($"= ride {ride.Id} closed");
            }
            return Results.Ok();
        }));
        app.MapPost("/ride-messages/{rideId}/driver/request-reinstate", (string rideId, HttpRequest r) => RideCall(r, rideId, (d, ride) =>
        {
            // Only the ride's winner may ask for reinstatement; anyone else gets 403 and nothing
            // is recorded.
            if (ride.Winner != d.AppKey) return Results.StatusCode(403);
            ride.ReinstateRequested = DateTime.UtcNow;
            state.Log($"<- request-reinstate {ride.Id} from {BackendState.Label(d)}");
            return Results.Ok();
        }));
        // Only a timestamp is recorded here; the log line gives the console command the dispatcher
        // uses to answer.
        app.MapPost("/ride-messages/{rideId}/driver/request-client-contact", (string rideId, HttpRequest r) => RideCall(r, rideId, (d, ride) =>
        {
            ride.ClientContactRequested = DateTime.UtcNow;
            state.Log($"<- request-client-contact {ride.Id} from {BackendState.Label(d)} (answer with: contact {ride.Id})");
            return Results.Ok();
        }));
        // The number to dial, raw: the ride's client phone, for the ride's driver when proxied calls are allowed.
        app.MapPost("/ride-communication/{rideId}/request-call", (string rideId, HttpRequest r) => RideCall(r, rideId, (d, ride) =>
        {
            // The checks run in order. A winner without ProxiedPhonecallAllowed is refused for
            // that reason first; a permitted winner with a blank client phone gets "refused: no
            // client phone".
            var answer = !d.ProxiedPhonecallAllowed ? "refused: proxied calls not allowed"
                : ride.Winner != d.AppKey ? "refused: not the ride's driver"
                : string.IsNullOrWhiteSpace(ride.ClientPhone) ? "refused: no client phone" : ride.ClientPhone;
            state.Log($"<- request-call {ride.Id} from {BackendState.Label(d)}: {answer}");
            // The refusal reason only reaches the log; the app gets a bare 403, or the phone
            // number as plain text.
            return answer.StartsWith("refused") ? Results.StatusCode(403) : Text(ride.ClientPhone);
        }));
        // Every request is kept in AddressRequests; newlines in the details become " / " only in
        // the log line, not in the stored record.
        app.MapPost("/utilities/address-request", (CreateAddressRequest body, HttpRequest r) => Own(state, r, null, d =>
        {
            state.AddressRequests.Add(new AddressRequestRecord
            {
                AppKey = d.AppKey, AddressName = body.AddressName, RequestType = body.RequestType, Details = body.Details,
                RideIdentifier = body.RideIdentifier, Received = DateTime.UtcNow,
            });
            state.Log($"<- address-request {body.RideIdentifier} from {BackendState.Label(d)}: \"{body.AddressName}\" {body.RequestType}: {body.Details?.Replace("\n", " / ")}");
            return Results.Ok();
        }));

        // Returns HTML for the calling device, built by DeviceInfoHtml.
        app.MapGet("/device-info/display", (HttpRequest r) => Own(state, r, null, d => Results.Content(state.DeviceInfoHtml(d), "text/html")));
    }

    // ---- helpers -------------------------------------------------------------------------------

    /// <summary>Runs f for the device of the bearer token, under the state lock: 401 without a valid token, 403 for another device's key.</summary>
    private static IResult Own(BackendState state, HttpRequest r, string appKey, Func<Device, IResult> f)
    {
        // A missing header gives an empty string, which leaves token null.
        var header = r.Headers.Authorization.ToString();
        // The scheme is matched without regard to case, so "bearer abc " yields the token "abc".
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header["Bearer ".Length..].Trim() : null;
        lock (state.Gate)
        {
            var d = state.DeviceForToken(token);
            // A token that maps to no device gets 401.
            if (d == null) return Results.StatusCode(401);
            // A null appKey means the route carries no key, so any device may call; otherwise, for
            // example, a token for K1 calling /users/K2/tenant gets 403.
            if (appKey != null && appKey != d.AppKey) return Results.StatusCode(403);
            // The callback runs while holding Gate, so every callback passed here is synchronous.
            return f(d);
        }
    }

    private static List<T> After<T>(List<T> items, Func<T, string> id, string lastId)
    {
        // For ids [a,b,c,d], lastId "b" gives index 1 and returns [c,d]; both a null id and an id
        // that isn't found give -1, so the whole list comes back.
        var index = lastId == null ? -1 : items.FindIndex(x => id(x) == lastId);
        return items.Skip(index + 1).ToList();
    }

    /// <summary>The app's multipart message: MessageText and an optional AudioRecording file.</summary>
    private static async Task<(string Text, byte[] Audio)> ReadMessageForm(HttpRequest r)
    {
        // A body that is not a form gives (null, null), which both message routes answer with 400.
        if (!r.HasFormContentType) return (null, null);
        var form = await r.ReadFormAsync();
        var text = form["MessageText"].ToString();
        // Without an audio file, empty text becomes null and is rejected, so a message needs text
        // or audio.
        if (form.Files["AudioRecording"] is not { } file) return (text.Length == 0 ? null : text, null);
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        // With an audio file, empty text is kept as "" rather than null, so voice-only messages
        // are accepted; the whole file is copied into memory.
        return (text.Length == 0 ? "" : text, ms.ToArray());
    }
}
