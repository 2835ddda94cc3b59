/*
 * Shown while the device waits for activation. It displays the registration code as a QR image and
 * the short nano code. When the device has been deactivated, it shows a message and a reinitialize
 * button instead of the short code. Each OnResume first checks the connection; when offline, it
 * pops itself and shows NoConnectionFragment. Codes and state are read from MainActivity. The
 * reinitialize button asks for confirmation, then reinitializes the device and re-queries
 * activation status, in that order.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic;
using Evnolio.Mobile.Communications.Common.Models.Api;

namespace Pilot
{
    public class PendingActivationFragment : Fragment, IMenuProvider
    {
        private TextView _descriptionTextView;
        private TextView _appKeyTextView;
        private TextView _shortCodeTextView;
        private Button _reinitializeButton;
        private ImageView _barcodeImage;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
            var view = inflater.Inflate(Resource.Layout.pending_activation_fragment, container, false);

            _descriptionTextView = view.FindViewById<TextView>(Resource.Id.descriptionTextView);
            _appKeyTextView = view.FindViewById<TextView>(Resource.Id.appKeyTextView);
            _shortCodeTextView = view.FindViewById<TextView>(Resource.Id.shortCodeTextView);
            _reinitializeButton = view.FindViewById<Button>(Resource.Id.reinitButton);
            _barcodeImage = view.FindViewById<ImageView>(Resource.Id.barcodeImage);

            // The handlers are attached to freshly inflated views, so they do not pile up across
            // view recreations.
            _appKeyTextView.Click += AppKeyTextView_Click;
            _reinitializeButton.Click += _reinitializeButton_Click;

            return view;
        }

        /// <summary>
        /// This is a hard cast, so it throws if the host is not a MainActivity.
        /// </summary>
        private MainActivity MainActivity => (MainActivity)Activity;

        public override void OnResume()
        {
            base.OnResume();

            // When offline, the fragment removes itself from the back stack and adds the
            // no-connection screen. Returning skips the rest of the setup.
            if (!MainActivity.IsConnected)
            {
                MainActivity.SupportFragmentManager.PopBackStack();
                MainActivity.AddSpecificFragment(new NoConnectionFragment(), false);
                return;
            }

            // The deactivated branch hides the short code, tints the app key pink and shows the
            // reinitialize button. The else branch shows the code again and hides the button.
            if (MainActivity.State.IsDeactivated)
            {
                _descriptionTextView.Text = "Codul aferent acestui dispozitiv a fost DEZACTIVAT. Contactați secretariatul pentru detalii!";
                _shortCodeTextView.Text = string.Empty;
                _shortCodeTextView.Visibility = ViewStates.Gone;
                _appKeyTextView.SetTextColor(Color.Pink);
                _reinitializeButton.Visibility = ViewStates.Visible;
            }
            else
            {
                _shortCodeTextView.Text = MainActivity.NanoCode;
                _shortCodeTextView.Visibility = ViewStates.Visible;
                _reinitializeButton.Visibility = ViewStates.Gone;
            }

            // The QR code is drawn in both branches.
            DrawQrCode();
        }

        /// <summary>
        /// Renders MainActivity.RegistrationCode into _barcodeImage. Any exception from encoding or
        /// bitmap creation is swallowed, and the image is left as it was.
        /// </summary>
        private void DrawQrCode()
        {
            // Draw the QR code
            try
            {
                // Encodes the registration code as a 760x760 QR matrix; matrix[x, y] is true for dark
                // modules.
                var matrix = new MultiFormatWriter().encode(MainActivity.RegistrationCode, ZXing.BarcodeFormat.QR_CODE, 760, 760);

                // Pixels are stored row by row at index y * width + x. For example, pixel (3, 2)
                // in a 760-wide image sits at 2 * 760 + 3 = 1523.
                int[] pixels = new int[matrix.Width * matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                {
                    int offset = y * matrix.Width;
                    for (int x = 0; x < matrix.Width; x++)
                    {
                        // Dark modules become opaque black and light ones opaque white. unchecked
                        // is needed because both ARGB constants exceed int.MaxValue.
                        pixels[offset + x] = matrix[x, y] ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
                    }
                }

                var bitmap = Bitmap.CreateBitmap(matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
                // The stride equals matrix.Width because the array has no padding between rows.
                bitmap.SetPixels(pixels, 0, matrix.Width, 0, 0, matrix.Width, matrix.Height);

                var stream = new MemoryStream();
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                stream.Close();

                _barcodeImage.SetImageBitmap(bitmap);
            }
            catch
            {
            }
        }

        private void AppKeyTextView_Click(object sender, System.EventArgs e)
        {
            // The full registration code appears in this label only after the label is tapped.
            _appKeyTextView.Text = MainActivity.RegistrationCode;
        }

        private void _reinitializeButton_Click(object sender, System.EventArgs e)
        {
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Confirmați reactivarea");
            builder.SetMessage("Această acțiune șterge toate datele de pe telefon, va fi necesar să contactați secretariatul pentru reactivare");
            // The device is reinitialized first, and the activation status query is awaited after
            // that.
            builder.SetPositiveButton("Reactivează", async (o, b) =>
            {
                MainActivity.PerformDeviceReinitialization();
                await MainActivity.ReQueryActivationStatusAsync();
            });
            // The negative button only closes the dialog.
            builder.SetNegativeButton("Renunță", (o, c) => { });
            builder.Show();
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            if (menu != null)
                menu.Clear();

            menuInflater.Inflate(Resource.Menu.re_query, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            if (item.ItemId == Resource.Id.menu_re_query)
            {
                // The query is queued on the main thread, and the item is reported as handled
                // without waiting for it.
                MainThread.BeginInvokeOnMainThread(async () => await (Activity as MainActivity).ReQueryActivationStatusAsync());
                return true;
            }

            return false;
        }
    }
}
