/*
 * Builds the ApplicationState snapshot by combining settings kept in one private
 * shared-preferences file with answers from an identity server and from a tenant-specific REST
 * API. GetApplicationStateAsync sets the order of work. It reads the registration code, gets a
 * password-grant token wrapped in AuthorizationDetails, and resolves the tenant, which is cached
 * locally after the first successful lookup. From the tenant it derives the API base URL, then
 * reports the app version, verifies the device and queries per-device flags. The cached token, its
 * expiry and _apiUrlBase are static state shared by every call, and _apiUrlBase must be set before
 * any API method or CreateApiHandler runs. Most remote getters catch their exceptions and return a
 * fallback, so one failing endpoint leaves a default instead of aborting the whole build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Telephony;
using Java.Net;
using Pilot.Logic.Models;
using Pilot.Services;
using Xamarin.Essentials;
using static Android.App.Application;
using Microsoft.AppCenter.Crashes;
using IdentityModel.Client;
using Evnolio.Mobile.Communications.Common.Models.Api;
using ActivePenalty = Pilot.Logic.Models.ActivePenalty;

namespace Pilot.Logic
{
    public static class ApplicationStateFactory
    {
        /// <summary>
        /// Token shared by every AuthorizationDetails built here; GetTokenAsync reuses it until it
        /// nears expiry, and GetApplicationStateAsync clears it at the start of each build.
        /// </summary>
        private static TokenResponse _tokenResponse;
        /// <summary>
        /// Local-clock expiry of _tokenResponse, set to the fetch time plus the token's ExpiresIn
        /// seconds.
        /// </summary>
        private static DateTime _tokenExpiration;
        /// <summary>
        /// Tenant-specific API root that every device-auths, penalty and event-log URL is appended
        /// to; empty when the tenant is unknown.
        /// </summary>
        private static string _apiUrlBase;

        /// <summary>
        /// Returns null when the device is offline, when getting a token fails, or when the verify
        /// request throws; in every other case it returns a state, even one built from invalid
        /// authorization with all remote flags at their fallbacks.
        /// </summary>
        public static async Task<ApplicationState> GetApplicationStateAsync(MainActivity activity)
        {
            if (!activity.IsConnected)
            {
                return null;
            }

            // Forces a fresh token for the current registration code; without this, a token cached
            // under an earlier code could be reused until it expires.
            _tokenResponse = null;

            // Empty when the device was never registered; GetAuthorizationDetailsAsync then
            // returns InvalidAuthorizationDetails without any network call.
            var regCode = GetRegistrationCode();
            var nanoCode = GetNanoCode();

            AuthorizationDetails auth;
            try
            {
                // Throws when the discovery document cannot be fetched within 10 seconds, which is
                // the case caught below.
                auth = await GetAuthorizationDetailsAsync(regCode);
            }
            catch(Exception)
            {
                // likely no internet data connection
                return null;
            }

            // Empty when auth is invalid or the lookup fails, which makes GetApiUrlBase return an
            // empty base as well.
            var tenant = await GetTenantAsync(auth);

            // setting api url base value AFTER the tenant is obtained
            _apiUrlBase = GetApiUrlBase(tenant);

            // Runs before the verify call, and its failures are ignored, so a version report that
            // cannot be sent never blocks startup.
            await UpdateApiVersionAsync(auth);

            string response;
            try
            {
                // Gives an empty string for invalid auth, a missing base URL or a non-success
                // status, and throws on network errors or the 1.5-second timeout.
                response = await GetApiStatusResponseAsync(auth);
            }
            catch(Exception)
            {
                // likely no internet data connection
                return null;
            }

            // The device counts as activated only when the verify body contains the registration
            // code, for example code ABC123 inside the returned body; an empty body means not
            // activated.
            var active = CheckApiStatus(response, regCode);
            // For an inactive device, the verify body itself becomes the reason shown, and it may
            // be empty.
            var deactivationReason = active ? string.Empty : response;

            // store activation timestamp if not already stored
            StoreActivationTimestamp(active);

            // Loading current active penalty
            ActivePenalty penalty = null;

            // The extra-info upload and the penalty lookup run only for activated devices;
            // otherwise penalty stays null.
            if (active)
            {
                // updating extra info
                var extraInfoNeeded = await GetExtraInfoNeededOptionAsync(auth);
                if (extraInfoNeeded)
                {
                    // Device details are sent only when the server's extra-info-needed flag comes
                    // back exactly "true".
                    await UpdateExtraInfoAsync(auth, activity);
                }

                // Null when there is no penalty or when the request or its deserialization fails.
                penalty = await GetCurrentPenaltyAsync(auth);
            }

            // Read after StoreActivationTimestamp, so on the first activation it returns the value
            // that was just written.
            var activationTimestamp = GetActivationTimestamp(active);
            // Uses the same verify body: false when it is empty or exactly "NOT-UPDATED", true for
            // any other text.
            var isUpdated = CheckUpdated(response);
            // May open the connection-down dialog on the activity, so it needs the real activity,
            // not just its context.
            var cabIdentifier = await GetCabLabelAsync(auth, activity);
            // These flag requests run one after another, each with its own HttpClient and token
            // lookup; any of them that fails yields false rather than stopping the build.
            var allowStationTime = await GetPeekOptionTimeAsync(auth);
            var allowPeekStationPosition = await GetPeekOptionPositionAsync(auth);
            var allowAssignmentObservation = await GetAssignmentObservationAsync(auth);
            var allowCall = await GetAllowPhoneCallsAsync(auth);
            var allowProxyCall = await GetAllowProxiedPhoneCallsAsync(auth);
            var isSupervisor = await GetSupervisorStateAsync(auth);
            // From here on, values come only from local preferences and stores, with no network
            // access.
            var autoNightTime = GetAutoNightTime();
            var nightTimeCurrent = GetCurrentNightTime();
            var displayMap = GetCurrentDisplayMap();
            var widgetTop = GetCurrentWidgetTop();
            // The tenant is passed so that the default sort order can depend on it.
            var stationOverviewSortCriteria = GetCurrentStationOverviewDefaultSort(tenant);
            var bidRequestStationSoundName = GetBidRequestStationSoundName();
            var bidRequestNoStationSoundName = GetBidRequestNoStationSoundName();
            var newMessageSoundName = GetNewMessageSoundName();
            var reminderSoundName = GetReminderSoundName();
            var textSize = GetTextSize();
            var dispatchMessages = GetStoredDispatchMessages();
            var anouncements = GetStoredAnouncements();

            // Several members are fixed constants rather than read from anywhere;
            // IsWebserviceHealthy is true whenever verify returned a non-blank body, even for a
            // deactivated device; sound resource ids are looked up from the chosen names, and the
            // bid-request sounds also depend on the tenant.
            return new ApplicationState
            {
                AuthorizationDetails = auth,
                Tenant = tenant,
                ApiUrl = _apiUrlBase,
                RegistrationCode = regCode,
                NanoCode = nanoCode,
                IsActivated = active,
                ActivationTimestamp = activationTimestamp,
                DeactivationReason = deactivationReason,
                IsUpdated = isUpdated,
                CabIdentifier = cabIdentifier,
                AllowStationTime = allowStationTime,
                AllowPeekStationPosition = allowPeekStationPosition,
                AllowAssignmentObservation = allowAssignmentObservation,
                AllowCall = allowCall,
                AllowProxyCall = allowProxyCall,
                AllowPeekPreviousOrderMessages = true,
                TimeSpanPeekDispatchMessagesAfterReading = null,
                TimeSpanPeekDispatchAnouncementsAfterReading = null,
                IsSupervisor = isSupervisor,
                IsWebserviceHealthy = !string.IsNullOrWhiteSpace(response),
                AllowNotifications = true,
                AutoNightTime = autoNightTime,
                CurrentNightTime = nightTimeCurrent,
                DisplayMap = displayMap,
                WidgetTop = widgetTop,
                StationOverviewDefaultSort = stationOverviewSortCriteria,
                HourOfStartAutoNightTime = GetHourOfStartAutoNightTime(),
                HourOfEndAutoNightTime = GetHourOfEndAutoNightTime(),
                ActivePenalty = penalty,
                BidRequestStationSoundName = bidRequestStationSoundName,
                BidRequestNoStationSoundName = bidRequestNoStationSoundName,
                BidRequestStationSoundResourceId = NotificationSoundHelpers.GetSoundResourceId(NotificationType.Station, bidRequestStationSoundName, tenant),
                BidRequestNoStationSoundResourceId = NotificationSoundHelpers.GetSoundResourceId(NotificationType.NoStation, bidRequestNoStationSoundName, tenant),
                NewMessageSoundName = newMessageSoundName,
                ReminderSoundName = reminderSoundName,
                NewMessageSoundResourceId = MessageNotificationSoundHelpers.GetSoundResourceId(MessageNotificationType.NewMessage, newMessageSoundName),
                ReminderSoundResourceId = MessageNotificationSoundHelpers.GetSoundResourceId(MessageNotificationType.Reminder, reminderSoundName),
                TextSize = textSize,
                DispatchMessages = dispatchMessages,
                DispatchAnouncements = anouncements,
            };
        }

        /// <summary>
        /// Parses the stored first-activation time written by StoreActivationTimestamp; an empty or
        /// malformed value gives null.
        /// </summary>
        private static DateTime? GetActivationTimestamp(bool active)
        {
            // returns null if the app is not activated
            if (!active)
            {
                return null;
            }

            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            var timestampString = sharedPreferences.GetString(ApplicationStrings.ActivationTimestamp, string.Empty);
            // The format string must match the one used when writing; AssumeLocal is used because
            // the value was written from DateTime.Now.
            if (DateTime.TryParseExact(timestampString, "yyyyMMdd HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime activationTimestamp))
            {
                return activationTimestamp;
            }

            return null;
        }

        /// <summary>
        /// Write-once: the first time the device is seen active, its local time is stored, and
        /// later calls leave that value unchanged.
        /// </summary>
        private static void StoreActivationTimestamp(bool active)
        {
            if (!active)
            {
                return;
            }

            try
            { 
                // Passes true so that the lookup actually reads the store instead of
                // short-circuiting on inactivity.
                var currentLocalTimestamp = GetActivationTimestamp(true);
                if (currentLocalTimestamp != null)
                {
                    // first activation timestamp already stored - nothing to do
                    return;
                }

                var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
                var sharedPreferencesEditor = sharedPreferences.Edit();
                // Written in the same "yyyyMMdd HHmmss" invariant format that
                // GetActivationTimestamp parses; changing one without the other makes the stored
                // timestamp unreadable.
                sharedPreferencesEditor.PutString(ApplicationStrings.ActivationTimestamp, DateTime.Now.ToString("yyyyMMdd HHmmss", CultureInfo.InvariantCulture));
                // Commit writes synchronously, so the GetActivationTimestamp call that follows in
                // GetApplicationStateAsync sees the new value.
                sharedPreferencesEditor.Commit();
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Wraps the registration code and the result of its first token request; later token needs
        /// go through GetAccessTokenLogic.
        /// </summary>
        public static async Task<AuthorizationDetails> GetAuthorizationDetailsAsync(string regCode)
        {
            if (string.IsNullOrWhiteSpace(regCode))
            {
                // A blank code short-circuits before any network call, so no token is requested.
                return new InvalidAuthorizationDetails();
            }

            // generating authorization token
            var tokenResponse = await GetTokenAsync(regCode);

            // IsValid reflects only the first token response; GetAccessTokenLogic calls
            // GetTokenAsync again each time, so the cached token is reused until it nears expiry.
            return new AuthorizationDetails
            {
                AppKey = regCode,
                IsValid = !tokenResponse.IsError,
                GetAccessTokenLogic = async () => {
                    var tResponse = await GetTokenAsync(regCode);
                    return tResponse.AccessToken;
                }
            };
        }

        /// <summary>
        /// Refreshes when there is no token or it expires within 30 seconds; for example, a token
        /// with ExpiresIn 3600 fetched at time T is reused until about T+3570 seconds.
        /// </summary>
        private static async Task<TokenResponse> GetTokenAsync(string username)
        {
            // if there not exsists a valid token, we will refresh it
            if ((_tokenResponse == null) ||
                (_tokenExpiration < DateTime.Now.AddSeconds(30)))
            {
                // Exceptions from the authority propagate to the caller; the failed result is not
                // cached.
                _tokenResponse = await GetTokenFromAuthorityAsync(username);
            }

            return _tokenResponse;
        }

        private static async Task<TokenResponse> GetTokenFromAuthorityAsync(string username)
        {
            // Uses a plain handler rather than CreateApiHandler because this request goes to the
            // identity server, not the tenant API.
            using (var handler = new HttpClientHandler())
            {
                using (var client = new HttpClient(handler))
                {
                    // The 10-second cancellation token is passed only to the discovery request.
                    using (var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    {
                        var disco = await client.GetDiscoveryDocumentAsync(ApplicationStrings.IdentityUrl, tokenSource.Token);
                        if (disco.IsError)
                        {
                            // failed to get authority discovery document
                            throw new Exception("Connection");
                        }

                        // Password grant that sends the registration code as the user name; an
                        // error response is returned, not thrown, and callers read IsError.
                        var response = await client.RequestPasswordTokenAsync(new PasswordTokenRequest
                        {
                            Address = disco.TokenEndpoint,
                            ClientId = "YOUR_CLIENT_ID",
                            UserName = username,
                            Password = "YOUR_PASSWORD",
                            Scope = "customAPI"
                        });

                        // Expiry is measured from the local clock at the moment the response
                        // arrives.
                        _tokenExpiration = DateTime.Now.AddSeconds(response.ExpiresIn);
                        return response;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Fetches the active penalty for this device's key and maps the JSON case-insensitively;
        /// GetStringAsync throws on a non-success status, so that case also ends in null.
        /// </summary>
        public static async Task<ActivePenalty> GetCurrentPenaltyAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return null;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var result = await httpClient.GetStringAsync(_apiUrlBase + "/realtime-device-management/penalties/" + auth.AppKey);
                        return JsonSerializer.Deserialize<ActivePenalty>(result, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Same request pattern as GetCurrentPenaltyAsync, but for the stored event log; it gives
        /// null on invalid auth or on any failure.
        /// </summary>
        public static async Task<AppEventLog> GetCurrentEventLogDumpAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return null;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var result = await httpClient.GetStringAsync(_apiUrlBase + "/application-event-logs/" + auth.AppKey);
                        return JsonSerializer.Deserialize<AppEventLog>(result, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the event log as JSON; the response status is not inspected, and every exception
        /// is dropped.
        /// </summary>
        public static async Task SetCurrentEventLogDumpAsync(AuthorizationDetails auth, AppEventLog log)
        {
            if (!auth.IsValid)
            {
                return;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        // Serialized with default options, so property names keep their declared
                        // casing, while reads elsewhere here match names case-insensitively.
                        await httpClient.PostAsync(_apiUrlBase + "/application-event-logs/" + auth.AppKey, new StringContent(JsonSerializer.Serialize(log), Encoding.UTF8, "application/json"));
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
            }
        }

        /// <summary>
        /// Returns "NA" instead of a blank or failed lookup, so the extra-info URL segment is never
        /// empty.
        /// </summary>
        private static string GetCarrierName(MainActivity activity)
        {
            try
            {
                var telManager = (TelephonyManager)activity.GetSystemService(Android.Content.Context.TelephonyService);
                var carrierName = telManager.NetworkOperatorName;

                return string.IsNullOrWhiteSpace(carrierName) ? "NA" : carrierName;
            }
            catch
            {
                return "NA";
            }
        }

        /// <summary>
        /// An empty result marks an unregistered device for the rest of the state build.
        /// </summary>
        private static string GetRegistrationCode()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            return sharedPreferences.GetString(ApplicationStrings.RegistrationCode, string.Empty);
        }

        private static string GetNanoCode()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // Falls back to "00000" when no code has been stored.
            return sharedPreferences.GetString(ApplicationStrings.NanoCode, "00000");
        }

        /// <summary>
        /// Preference booleans are stored as text, and Boolean.Parse accepts "True" or "False" in
        /// any casing; the default is on.
        /// </summary>
        private static bool GetAutoNightTime()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            string result = sharedPreferences.GetString(ApplicationStrings.ApplicationAutoNightTime, "True");

            return Boolean.Parse(result);
        }

        private static short GetHourOfStartAutoNightTime()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // The hour is kept as text; a missing value gives 19, and an unparseable one also
            // falls back to 19.
            var value = sharedPreferences.GetString(ApplicationStrings.ApplicationHourOfStartAutoNightTime, "19");
            if (!short.TryParse(value, out var result))
            {
                return 19;
            }

            return result;
        }

        private static short GetHourOfEndAutoNightTime()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // A missing or unparseable end hour gives 6.
            var value = sharedPreferences.GetString(ApplicationStrings.ApplicationHourOfEndAutoNightTime, "6");
            if (!short.TryParse(value, out var result))
            {
                return 6;
            }

            return result;
        }

        private static bool GetCurrentNightTime()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // The stored night-time state defaults to off.
            string result = sharedPreferences.GetString(ApplicationStrings.ApplicationCurrentNightTime, "False");

            return Boolean.Parse(result);
        }

        private static bool GetCurrentDisplayMap()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // Defaults to showing the map.
            string result = sharedPreferences.GetString(ApplicationStrings.ApplicationDisplayMap, "True");

            return Boolean.Parse(result);
        }

        private static bool GetCurrentWidgetTop()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // Defaults to true when nothing has been stored.
            string result = sharedPreferences.GetString(ApplicationStrings.ApplicationWidgetTop, "True");

            return Boolean.Parse(result);
        }

        /// <summary>
        /// Tenant "GENERAL" defaults to name order, and other tenants default to distance; a stored
        /// value other than "name" or "distance" also gives Distance.
        /// </summary>
        private static StationOverviewSortCriteria GetCurrentStationOverviewDefaultSort(string tenant)
        {
            var defaultValue = tenant == "GENERAL" ? "name" : "distance";

            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            var strValue = sharedPreferences.GetString(ApplicationStrings.ApplicationStationOverviewDefaultSort, defaultValue);
            switch (strValue)
            {
                case "name":
                    return StationOverviewSortCriteria.Alphabetic;
                case "distance":
                    return StationOverviewSortCriteria.Distance;
                default:
                    return StationOverviewSortCriteria.Distance;
            }
        }

        /// <summary>
        /// Reports the installed version name and numeric version code to the API, and gives up
        /// silently after 2.5 seconds or on any error.
        /// </summary>
        private static async Task UpdateApiVersionAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return;
            }

            // gathering information about current application
            var applicationContext = Application.Context.ApplicationContext;
            // Flag 0 requests only the basic package info, which is enough for the version fields.
            var packageInfo = applicationContext.PackageManager.GetPackageInfo(applicationContext.PackageName, 0);

            var versionName = packageInfo.VersionName;
            // PackageInfoCompat gives the long version code whatever the device's API level.
            var versionCode = AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(packageInfo);

            // updating information
            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        using (var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(2.5)))
                        {
                            // The version values are placed directly in the URL path, and the body
                            // is empty.
                            await httpClient.PutAsync($"{_apiUrlBase}/device-auths/{auth.AppKey}/setVersion/{versionName}/{versionCode}", new StringContent(""), tokenSource.Token);
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sends manufacturer-model, OS version and carrier as URL path segments; failures are
        /// reported to crash tracking and are not rethrown.
        /// </summary>
        private static async Task UpdateExtraInfoAsync(AuthorizationDetails auth, MainActivity activity)
        {
            if (!auth.IsValid)
            {
                return;
            }

            // Initialized to empty so the diagnostic dictionary below has values even if the
            // failure happens before they are assigned.
            var manufacturerModel = string.Empty;
            var version = string.Empty;
            var carrier = string.Empty;

            // updating information
            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        // Gathered inside the try so that any exception is reported together with
                        // the partial values.
                        manufacturerModel = GetManufacturerModel();
                        version = GetVersionString();
                        carrier = GetCarrierName(activity);

                        // No cancellation token is passed, so only the HttpClient default timeout
                        // limits this request.
                        await httpClient.PutAsync($"{_apiUrlBase}/device-auths/{auth.AppKey}/setExtraInfo/{manufacturerModel}/{version}/{carrier}", new StringContent(""));
                    }
                    catch (Exception ex)
                    {
                        // Records which device values were being sent when the upload failed.
                        var diag = new Dictionary<string, string>()
                        {
                            { "appkey", auth.AppKey },
                            { "manuf-model", manufacturerModel },
                            { "version", version },
                            { "carrier", carrier },
                        };
                        Crashes.TrackError(ex, diag);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the OS version string, or "NA" when it is blank or cannot be read.
        /// </summary>
        private static string GetVersionString()
        {
            try
            {
                var versionString = DeviceInfo.VersionString;

                return string.IsNullOrWhiteSpace(versionString) ? "NA" : versionString;
            }
            catch
            {
                return "NA";
            }
        }
        
        /// <summary>
        /// Combines manufacturer and model with a dash, and returns "NA" if reading them throws.
        /// </summary>
        private static string GetManufacturerModel()
        {
            try
            {
                var manufacturerAndModel = DeviceInfo.Manufacturer + "-" + DeviceInfo.Model;

                return string.IsNullOrWhiteSpace(manufacturerAndModel) ? "NA" : manufacturerAndModel;
            }
            catch
            {
                return "NA";
            }
        }

        /// <summary>
        /// Unlike the other getters, this one logs and rethrows, so a network error or the
        /// 1.5-second timeout makes GetApplicationStateAsync return null.
        /// </summary>
        private static async Task<string> GetApiStatusResponseAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid || string.IsNullOrWhiteSpace(_apiUrlBase))
            {
                return string.Empty;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        // A cancellation from this timeout surfaces as an exception, which the
                        // catch below rethrows.
                        using (var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(1.5)))
                        {
                            var response = await httpClient.GetAsync(_apiUrlBase + "/device-auths/verify/" + auth.AppKey, tokenSource.Token);
                            if (!response.IsSuccessStatusCode)
                            {
                                return string.Empty;
                            }

                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Only the exact text "NOT-UPDATED" counts as outdated; a blank body counts as not updated
        /// too.
        /// </summary>
        private static bool CheckUpdated(string response)
        {
            if (string.IsNullOrWhiteSpace(response))
            {
                return false;
            }

            return response != "NOT-UPDATED";
        }
        
        /// <summary>
        /// A substring check, so any body that contains the code anywhere counts as activated.
        /// </summary>
        private static bool CheckApiStatus(string response, string regCode)
        {
            return !string.IsNullOrWhiteSpace(response) && response.Contains(regCode);
        }

        /// <summary>
        /// Returns the raw label text, "NOCB" when auth is invalid, and "ERR" when the request
        /// fails for any reason.
        /// </summary>
        private static async Task<string> GetCabLabelAsync(AuthorizationDetails auth, MainActivity activity)
        {
            if (!auth.IsValid)
            {
                return "NOCB";
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        return await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/cab-label/" + auth.AppKey);
                    }
                    catch (Exception ex)
                    {
                        // Only WebException and SocketException bring up the connection dialog;
                        // every other failure just yields "ERR".
                        if (ex is WebException || ex is SocketException)
                        {
                            // error either from client or from the service side
                            var dialog = new ConnectionDownDialog(activity);
                            if (!dialog.IsShowing)
                            {
                                dialog.Show();
                            }
                            // The message text is set after the dialog is shown.
                            dialog.UpdateMainText("Este posibil să aveți probleme cu conexiunea la internet."
                                + " Închideți aplicația, faceți un test de viteză și reveniți în aplicație"
                                + " doar după ce se remediază problemele de conexiune.");
                            dialog.UpdateAdditionalText("Dacă aveți probleme în continuare încercați un restart al telefonului!");
                        }

                        return "ERR";
                    }
                }
            }
        }

        /// <summary>
        /// Like the other flag getters below, this returns true only for a body that is exactly
        /// "true"; for example, a JSON-quoted "\"true\"" or "True" gives false.
        /// </summary>
        private static async Task<bool> GetPeekOptionTimeAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var peekOption = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/cab-station-peek-time/" + auth.AppKey);
                        return peekOption == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Flag for proxied phone calls; it is false on invalid auth, on any failure, or for any
        /// body other than exactly "true".
        /// </summary>
        private static async Task<bool> GetAllowProxiedPhoneCallsAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var allowProxyCalls = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/proxied-phonecall-allowed/" + auth.AppKey);
                        return allowProxyCalls == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Flag for direct phone calls, with the same exact-"true" rule and false fallback.
        /// </summary>
        private static async Task<bool> GetAllowPhoneCallsAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var allowPhoneCalls = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/phonecall-allowed/" + auth.AppKey);
                        return allowPhoneCalls == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Flag allowing a peek at station positions; same rule as the time flag.
        /// </summary>
        private static async Task<bool> GetPeekOptionPositionAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var peekOption = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/cab-station-peek-position/" + auth.AppKey);
                        return peekOption == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Flag allowing assignment observation; same exact-"true" rule.
        /// </summary>
        private static async Task<bool> GetAssignmentObservationAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var option = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/allow-assignment-observation/" + auth.AppKey);
                        return option == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether the server wants UpdateExtraInfoAsync to run; failure means no upload.
        /// </summary>
        private static async Task<bool> GetExtraInfoNeededOptionAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var result = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/extra-info-needed/" + auth.AppKey);
                        return result == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Supervisor flag; any failure treats the device as a non-supervisor.
        /// </summary>
        private static async Task<bool> GetSupervisorStateAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return false;
            }

            using (var handler = CreateApiHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        var state = await httpClient.GetStringAsync(_apiUrlBase + "/device-auths/is-supervisor/" + auth.AppKey);
                        return state == "true";
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Once a tenant has been stored, it is returned for every later build without asking the
        /// server again.
        /// </summary>
        private static async Task<string> GetTenantAsync(AuthorizationDetails auth)
        {
            if (!auth.IsValid)
            {
                return String.Empty;
            }

            // first check .. if it's locally stored we just return it
            var storedTenant = GetStoredTenant();
            if (!string.IsNullOrWhiteSpace(storedTenant))
            {
                return storedTenant;
            }

            // The tenant is resolved from the identity server, since the tenant API URL is not yet
            // known at this point.
            var identityAuthServerUrl = ApplicationStrings.IdentityUrl + "/users/" + auth.AppKey + "/tenant";
            using (var handler = new HttpClientHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        httpClient.SetBearerToken(await auth.GetAccessTokenAsync());

                        using (var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(2.5)))
                        {
                            // Only a successful answer is read as the tenant, so an error body is
                            // never cached.
                            var response = await httpClient.GetAsync(identityAuthServerUrl, tokenSource.Token);
                            if (!response.IsSuccessStatusCode)
                            {
                                return string.Empty;
                            }
                            var tenantName = await response.Content.ReadAsStringAsync();

                            // A blank answer is not stored, so the lookup is tried again on the
                            // next build.
                            if (string.IsNullOrWhiteSpace(tenantName))
                            {
                                return string.Empty;
                            }

                            StoreTenant(tenantName);

                            return tenantName;
                        }
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the tenant name to its API root; an empty or unrecognized tenant gives an empty
        /// base, which makes the verify step return empty and the device count as not activated.
        /// </summary>
        private static string GetApiUrlBase(string tenant)
        {
            switch (tenant)
            {
                case "WELVINOR":
                    return "https://tenant-one.api.example";
                case "GENERAL":
                    return "https://tenant-two.api.example";
                case "ZENTALOR":
                    return "https://tenant-three.api.example";
                case "DEV1DEO":
                    return ApplicationStrings.DevApiUrl;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Picks the handler by comparing the current _apiUrlBase with the development URL, so the
        /// result depends on GetApplicationStateAsync having set it.
        /// </summary>
        private static HttpMessageHandler CreateApiHandler()
        {
            // the local development server uses a certificate of its own
            if (_apiUrlBase == GetApiUrlBase("DEV1DEO"))
            {
                return new IgnoreSSLClientHandler();
            }

            return new HttpClientHandler();
        }

        private static string GetStoredTenant()
        {
            // Empty when no tenant has been stored yet, which triggers the remote lookup.
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            return sharedPreferences.GetString(ApplicationStrings.StoredTenant, string.Empty);
        }

        private static string GetBidRequestStationSoundName()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // Sound names default to "normal" when nothing has been stored, here and in the three
            // readers below.
            return sharedPreferences.GetString(ApplicationStrings.ApplicationStationSound, "normal");
        }

        private static string GetBidRequestNoStationSoundName()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            return sharedPreferences.GetString(ApplicationStrings.ApplicationNoStationSound, "normal");
        }

        private static string GetNewMessageSoundName()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            return sharedPreferences.GetString(ApplicationStrings.ApplicationNewMessageSound, "normal");
        }

        private static string GetReminderSoundName()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            return sharedPreferences.GetString(ApplicationStrings.ApplicationReminderSound, "normal");
        }

        /// <summary>
        /// Text size is stored as text; a missing or unparseable value gives 20.
        /// </summary>
        private static short GetTextSize()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            var value = sharedPreferences.GetString(ApplicationStrings.ApplicationTextSize, "20");
            if (!short.TryParse(value, out var result))
            {
                return 20;
            }

            return result;
        }

        /// <summary>
        /// A failed write is reported to crash tracking and is not rethrown, so the tenant is still
        /// used for this build and is looked up again on the next one.
        /// </summary>
        private static void StoreTenant(string tenant)
        {
            try
            {
                var sharedPreferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
                var sharedPreferencesEditor = sharedPreferences.Edit();
                sharedPreferencesEditor.PutString(ApplicationStrings.StoredTenant, tenant);
                sharedPreferencesEditor.Commit();
            }
            catch (Exception ex)
            {
                var diag = new Dictionary<string, string>
                {
                    { "tenant", tenant }
                };
                Crashes.TrackError(ex, diag);
            }
        }

        private static IList<ChatMessage> GetStoredDispatchMessages()
        {
            // A new store instance is created on each call to read the saved dispatch messages.
            var messagesStore = new DispatchMessagesStore();
            return messagesStore.GetStoredMessages();
        } 
        
        private static IList<SavedMessage> GetStoredAnouncements()
        {
            // Reads the saved announcements through a new store instance on each call.
            var messagesStore = new DispatchAnouncementsStore();
            return messagesStore.GetStoredAnouncements();
        }
    }
}
