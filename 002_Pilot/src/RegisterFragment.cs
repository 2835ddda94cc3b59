/*
 * Collects the cab and car license numbers and posts them as JSON to the driver registration
 * endpoint under ConnectUrl. The returned app key and nano code are then passed to
 * MainActivity.PerformDeviceRegistrationAsync. The button is disabled with a progress label while
 * the work runs, and is restored only on failure. Any exception, including a non-success HTTP
 * status, is reported to App Center with both license values and shown as a toast.
 */
using Evnolio.Mobile.Communications.Common;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using Microsoft.AppCenter.Crashes;
using AndroidX.Core.View;
using AndroidX.Lifecycle;

namespace Pilot
{
    public class RegisterFragment : Fragment, IMenuProvider
    {
        private Button _registerButton;
        private EditText _cabLicenseText;
        private EditText _carLicenseText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
            var view = inflater.Inflate(Resource.Layout.register_fragment, container, false);

            _registerButton = view.FindViewById<Button>(Resource.Id.retryButton);
            _cabLicenseText = view.FindViewById<EditText>(Resource.Id.cabLicenseText);
            _carLicenseText = view.FindViewById<EditText>(Resource.Id.carLicenseText);

            _registerButton.Click += RegisterButtonClickAsync;

            return view;
        }

        private MainActivity MainActivity => Activity as MainActivity;

        /// <summary>
        /// This is async void because it is an event handler. The try block catches failures from
        /// both the fetch and the registration.
        /// </summary>
        private async void RegisterButtonClickAsync(object sender, System.EventArgs e)
        {
            _registerButton.Enabled = false;
            _registerButton.Text = "Se trimit datele către dispecerat";

            try
            {
                var fetchResult = await FetchKeyAsync(_cabLicenseText.Text, _carLicenseText.Text);
                // On success the button stays disabled with its progress text. Nothing here
                // re-enables it.
                await MainActivity.PerformDeviceRegistrationAsync(fetchResult.AppKey, fetchResult.NanoCode);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception, new Dictionary<string, string>()
                {
                    { "cab", _cabLicenseText.Text },
                    { "car", _carLicenseText.Text }
                });

                _registerButton.Text = "Trimite datele";
                _registerButton.Enabled = true;

                // For HTTP failures the message is the response reason phrase, thrown by
                // FetchKeyAsync.
                Toast.MakeText(Activity, TranslateReason(exception.Message), ToastLength.Long).Show();
            }
        }

        private string TranslateReason(string reason) => reason switch
        {
            "Bad request" => "Completați datele cerute!",
            _ => "Completați datele cerute!",
        };

        private async Task<RegisterResult> FetchKeyAsync(string cabLicense, string carLicense)
        {
            // A new handler and client are created for each call and disposed when the method
            // exits.
            using var handler = new HttpClientHandler();
            using var client = new HttpClient(handler);

            var request = new DriverRegisterRequestModel
            {
                CabLicense = cabLicense,
                CarLicense = carLicense
            };

            // The body is the request model serialized with default System.Text.Json options, sent
            // as UTF-8 JSON.
            var response = await client.PostAsync(Logic.ApplicationStrings.ConnectUrl + "/devices/drivers/register",
                    new StringContent(
                        JsonSerializer.Serialize(request)
                        , Encoding.UTF8, "application/json"));

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();

                // Case-insensitive matching lets the response's property casing differ from the
                // model's.
                var registerResponse = JsonSerializer.Deserialize<DriverRegisterResponseModel>(
                    content, new JsonSerializerOptions()
                    {
                        PropertyNameCaseInsensitive = true
                    });

                return new RegisterResult()
                {
                    AppKey = registerResponse.AppKey,
                    NanoCode = registerResponse.NanoCode
                };
            }

            // Any non-success status becomes an Exception whose message is the reason phrase.
            // RegisterButtonClickAsync passes that message to TranslateReason.
            throw new Exception(response.ReasonPhrase);
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // The menu is cleared and nothing is added, so this screen shows no toolbar items.
            if (menu != null)
                menu.Clear();
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            return false;
        }
    }

    /// <summary>
    /// Carries the app key and nano code from the registration response to the click handler.
    /// </summary>
    public class RegisterResult
    {
        public string AppKey { get; set; }

        public string NanoCode { get; set; }
    }
}
