/*
 * Calls the backend HTTP API for the driver app. Each method builds a URL from
 * ApplicationState.ApiUrl, sends one request with the caller's bearer token, and returns the reply
 * as a model, a list, a string or bytes. Each call that reaches the network makes its own
 * HttpClientHandler and HttpClient and disposes them on return, so no connection or header state
 * is shared between calls. Request and parsing errors are caught inside each try block. Readers
 * then return an empty list, an empty object, an empty string or null, while the void posts
 * complete silently. Some errors are also reported through Crashes.TrackError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Evnolio.Mobile.Communications.Common.Models.Api.Rides.Requests;
using IdentityModel.Client;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic.Models;
using Pilot.Services.Backend;

namespace Pilot.Services
{
	public class BackendClient
	{
		/// <summary>
		/// ApiUrl is read from this shared state on every call, so whatever value it holds at call
		/// time is used.
		/// </summary>
		private readonly ApplicationState _state;

		public BackendClient(ApplicationState state)
		{
			_state = state;
		}

		/// <summary>
		/// stationId goes into the path as a number, e.g. 12 gives .../stationed-devices-info/12. A
		/// non-success status makes GetStringAsync throw, so it ends in the empty list, the same
		/// result as a station with no devices.
		/// </summary>
		public async Task<IEnumerable<StationedDeviceInfo>> GetStationedDevicesInfoAsync(int stationId, string token)
		{
			// The handler and client are disposed when the method returns, after the awaited body
			// has been read.
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var response = await httpClient.GetStringAsync($"{_state.ApiUrl}/realtime-device-management/network/stationed-devices-info/{stationId}");
				// Names match case-insensitively, so camelCase JSON binds to PascalCase
				// properties. A body of literal null deserializes to null and is returned as null,
				// not as an empty list.
				return JsonSerializer.Deserialize<IEnumerable<StationedDeviceInfo>>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception ex)
			{
				return new List<StationedDeviceInfo>();
			}
		}

		/// <summary>
		/// Unlike GetStationedDevicesInfoAsync, this takes no station id and reads a different
		/// endpoint with a different element type.
		/// </summary>
		public async Task<IEnumerable<StationedDevice>> GetStationedDevicesAsync(string token)
		{
			// Uses the same per-call client pattern and error handling as
			// GetStationedDevicesInfoAsync.
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var response = await httpClient.GetStringAsync($"{_state.ApiUrl}/realtime-device-management/network/stationed-devices");
				return JsonSerializer.Deserialize<IEnumerable<StationedDevice>>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception ex)
			{
				return new List<StationedDevice>();
			}
		}

		public async Task<IEnumerable<GeoStation>> GetStationsAsync(string token)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var response = await httpClient.GetStringAsync($"{_state.ApiUrl}/realtime-device-management/stations/geo");
				var list = JsonSerializer.Deserialize<IEnumerable<GeoStation>>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
				// Drops stations whose Name equals the literal "La liber". The != comparison is
				// ordinal and case-sensitive, so other spellings remain. The result is a lazy
				// sequence that the caller evaluates. If the body was null, Where throws
				// ArgumentNullException here, and the catch returns the empty list.
				return list.Where(s => s.Name != "La liber");
			}
			catch (Exception ex)
			{
				return new List<GeoStation>();
			}
		}

		/// <summary>
		/// Uses GetAsync instead of GetStringAsync so the status can be checked without an
		/// exception.
		/// </summary>
		public async Task<ConfirmationDetails> GetCurrentOrderConfirmationDetailsAsync(string orderIdentifier, string token)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var response = await httpClient.GetAsync($"{_state.ApiUrl}/realtime-device-management/collaboration/{orderIdentifier}/confirmation");
				// A non-success status returns a new ConfirmationDetails with default values, the
				// same result the catch gives for transport or parse errors.
				if (!response.IsSuccessStatusCode) return new ConfirmationDetails();

				var result = await response.Content.ReadAsStringAsync();
				return JsonSerializer.Deserialize<ConfirmationDetails>(result, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception ex)
			{
				return new ConfirmationDetails();
			}
		}

		public async Task<IEnumerable<ActivePenalty>> GetAppliedPenaltiesAsync(string token)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var response = await httpClient.GetStringAsync($"{_state.ApiUrl}/realtime-device-management/penalties");
				// If the body is literal null, payload is null and reading Values throws, which
				// also ends in the empty list.
				var payload = JsonSerializer.Deserialize<PenaltiesCachePayload>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
				// The penalties payload holds each penalty as a JSON string in Values, so each
				// entry is deserialized a second time. The list is built inside the try, so a
				// malformed entry gives the empty list.
				return payload.Values.Select(v => JsonSerializer.Deserialize<ActivePenalty>(v, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })).ToList();
			}
			catch (Exception ex)
			{
				return new List<ActivePenalty>();
			}
		}

		public async Task<IEnumerable<DispatchMessage>> GetDispatchMessagesAsync(string token, string lastKnownMessageId)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/dispatch-messages/driver";
				// A null or whitespace id counts as absent. For example, "abc" gives
				// .../dispatch-messages/driver/abc, while "  " leaves the bare
				// .../dispatch-messages/driver path. The id is inserted into the path as is.
				if (!string.IsNullOrWhiteSpace(lastKnownMessageId))
				{
					url = $"{url}/{lastKnownMessageId}";
				}

				var response = await httpClient.GetStringAsync(url);
				return JsonSerializer.Deserialize<IEnumerable<DispatchMessage>>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception ex)
			{
				return new List<DispatchMessage>();
			}
		}

		/// <summary>
		/// Follows the GetDispatchMessagesAsync pattern on the dispatch-anouncements path, and its
		/// results use the same DispatchMessage model.
		/// </summary>
		public async Task<IEnumerable<DispatchMessage>> GetAnouncementsAsync(string token, string lastKnownAnouncementId)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/dispatch-anouncements/driver";
				if (!string.IsNullOrWhiteSpace(lastKnownAnouncementId))
				{
					url = $"{url}/{lastKnownAnouncementId}";
				}

				var response = await httpClient.GetStringAsync(url);
				return JsonSerializer.Deserialize<IEnumerable<DispatchMessage>>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception ex)
			{
				return new List<DispatchMessage>();
			}
		}

		/// <summary>
		/// Any failure returns null rather than an empty array, including a non-success status that
		/// GetByteArrayAsync turns into an exception. Callers must check for null before playing
		/// the audio.
		/// </summary>
		public async Task<byte[]> GetDispatchMessageAudioAsync(string token, string messageId)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/dispatch-messages/audio/{messageId}";
				return await httpClient.GetByteArrayAsync(url);
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		public async Task<string> PostDispatchMessagesAsync(string token, string messageText, StreamContent audioFile)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/dispatch-messages/driver";

				using (var multipartFormContent = new MultipartFormDataContent())
				{
					// The audio part is optional. Without it the form carries only the MessageText
					// field.
					if (audioFile != null)
					{
						// The server sees the field name AudioRecording and the file name
						// audioFile.wav whatever the stream's source. The form owns the added
						// content, so disposing the form at the end of the using block also
						// disposes the caller's audioFile.
						multipartFormContent.Add(audioFile, "AudioRecording", "audioFile.wav");
					}
					// StringContent throws on a null messageText, and that path ends in
					// string.Empty.
					multipartFormContent.Add(new StringContent(messageText), "MessageText");

					var response = await httpClient.PostAsync(url, multipartFormContent);
					var postResult = await response.Content.ReadAsStringAsync();

					// The body is parsed as a single JSON string whatever the status code. A reply
					// of "\"m-1\"" returns m-1, while an object or plain-text body fails to parse
					// and gives string.Empty.
					return JsonSerializer.Deserialize<string>(postResult, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
				}

			}
			catch (Exception ex)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Sends a POST with no body and discards the response. Every exception is swallowed, so
		/// the caller gets no sign whether the arrival was recorded.
		/// </summary>
		public async Task PostDriverArrivedAsync(string token, string ride)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var url = $"{_state.ApiUrl}/ride-messages/{ride}/driver/arrived";

				await httpClient.PostAsync(url, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same body-less, result-less POST pattern as PostDriverArrivedAsync, on the close-window
		/// path.
		/// </summary>
		public async Task PostRideWindowCloseAsync(string token, string ride)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var url = $"{_state.ApiUrl}/ride-messages/{ride}/driver/close-window";

				await httpClient.PostAsync(url, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same body-less, result-less POST pattern, on the request-reinstate path.
		/// </summary>
		public async Task PostAskReinstateAsync(string token, string ride)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var url = $"{_state.ApiUrl}/ride-messages/{ride}/driver/request-reinstate";

				await httpClient.PostAsync(url, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same body-less, result-less POST pattern, on the request-client-contact path.
		/// </summary>
		public async Task PostAskClientContactAsync(string token, string ride)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				var url = $"{_state.ApiUrl}/ride-messages/{ride}/driver/request-client-contact";

				await httpClient.PostAsync(url, null);
			}
			catch
			{
			}
		}

		public async Task PostCreateAddressRequestAsync(string token, string name, string ride, string details)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				// RequestType is fixed to "other" for every request sent from here. Default
				// serializer options apply, so no camelCase naming policy is added to the property
				// names.
				var body = JsonSerializer.Serialize(new CreateAddressRequest
				{
					AddressName = name,
					RequestType = "other",
					Details = details,
					RideIdentifier = ride
				});

				var content = new StringContent(body, Encoding.UTF8, "application/json");
				string url = $"{_state.ApiUrl}/utilities/address-request";

				await httpClient.PostAsync(url, content);
			}
			catch
			{
			}
		}

		/// <summary>
		/// lastKnownMessageId defaults to null, which fetches from the bare ride path. A non-blank
		/// id is appended, as in GetDispatchMessagesAsync.
		/// </summary>
		public async Task<IEnumerable<DispatchMessage>> GetRideMessagesAsync(string token, string ride, string lastKnownMessageId = null)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/ride-messages/{ride}/driver";
				if (!string.IsNullOrWhiteSpace(lastKnownMessageId))
				{
					url = $"{url}/{lastKnownMessageId}";
				}

				var response = await httpClient.GetStringAsync(url);
				return JsonSerializer.Deserialize<IEnumerable<DispatchMessage>>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception ex)
			{
				return new List<DispatchMessage>();
			}
		}

		/// <summary>
		/// Returns null on any failure, like GetDispatchMessageAudioAsync, but the URL is scoped to
		/// one ride.
		/// </summary>
		public async Task<byte[]> GetRideMessageAudioAsync(string token, string ride, string messageId)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/ride-messages/{ride}/audio/{messageId}";
				return await httpClient.GetByteArrayAsync(url);
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		/// <summary>
		/// POSTs to the same URL that GetRideMessagesAsync reads from. The form handling, ownership
		/// and string parsing match PostDispatchMessagesAsync.
		/// </summary>
		public async Task<string> PostRideMessagesAsync(string token, string ride, string messageText, StreamContent audioFile)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/ride-messages/{ride}/driver";

				using (var multipartFormContent = new MultipartFormDataContent())
				{
					if (audioFile != null)
					{
						multipartFormContent.Add(audioFile, "AudioRecording", "audioFile.wav");
					}
					multipartFormContent.Add(new StringContent(messageText), "MessageText");

					var response = await httpClient.PostAsync(url, multipartFormContent);
					var postResult = await response.Content.ReadAsStringAsync();

					return JsonSerializer.Deserialize<string>(postResult, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
				}
			}
			catch (Exception ex)
			{
				return string.Empty;
			}
		}

		public async Task PostReadReceiptsAsync(string token, IList<string> messageIds)
		{
			// With a null or empty list the method returns before any client is built, so no
			// request is sent.
			if (messageIds == null || messageIds.Count == 0)
			{
				return;
			}

			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/dispatch-messages-read-receipts/driver";
				// The anonymous object serializes as {"Messages":[...]}, e.g. ids a and b give
				// {"Messages":["a","b"]}.
				var response = await httpClient.PostAsync(url,
					new StringContent(
						JsonSerializer.Serialize(new { Messages = messageIds }),
						Encoding.UTF8,
						"application/json"));

				// Turns a non-success status into an exception so it reaches Crashes.TrackError.
				// The caller still sees normal completion.
				response.EnsureSuccessStatusCode();
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		/// <summary>
		/// Both the early return and the catch hand back the same emptyList instance. A body of
		/// literal null is returned as null.
		/// </summary>
		public async Task<IEnumerable<string>> PostReadReceiptsQueryAsync(string token, IList<string> messageIds)
		{
			var emptyList = new List<string>();
			if (messageIds == null || messageIds.Count == 0)
			{
				return emptyList;
			}

			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/dispatch-messages-read-receipts/driver/queries";
				var response = await httpClient.PostAsync(url,
					new StringContent(
						JsonSerializer.Serialize(new { Messages = messageIds }),
						Encoding.UTF8,
						"application/json"));

				response.EnsureSuccessStatusCode();
				var responseText = await response.Content.ReadAsStringAsync();
				return JsonSerializer.Deserialize<IEnumerable<string>>(responseText, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
				return emptyList;
			}
		}

		public async Task<string> CreateProxySessionAsync(string token, string ride)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/ride-communication/{ride}/request-call";
				// Sends an empty text body rather than null content.
				var response = await httpClient.PostAsync(url, new StringContent(string.Empty));

				response.EnsureSuccessStatusCode();
				// The response text is returned raw, without JSON parsing.
				return await response.Content.ReadAsStringAsync();
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the body of device-info/display as unparsed text. Failures are reported to
		/// Crashes and give string.Empty.
		/// </summary>
		public async Task<string> GetDeviceInfoAsync(string token)
		{
			using var handler = new HttpClientHandler();
			using var httpClient = new HttpClient(handler);
			httpClient.SetBearerToken(token);

			try
			{
				string url = $"{_state.ApiUrl}/device-info/display";
				return await httpClient.GetStringAsync(url);
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
				return string.Empty;
			}
		}
	}
}
