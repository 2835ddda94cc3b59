// Stand-in of the library Google Maps (Android.Gms.Maps): SupportMapFragment, the fragment that shows a map, and its view.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Gms.Maps
{
    public sealed class GoogleMapOptions : Java.Lang.Object
    {
        public GoogleMapOptions()
        {
        }
    }

    /// <summary>
    /// A fragment whose view is a map. GetMapAsync hands the map to the callback on the main thread
    /// once the view exists — never when the device has no Play services (the view then says so).
    /// </summary>
    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        private readonly List<IOnMapReadyCallback> _pending = new List<IOnMapReadyCallback>();
        private GoogleMap _map;
        private MapView _view;

        public SupportMapFragment()
        {
        }

        public static SupportMapFragment NewInstance(GoogleMapOptions options) => new SupportMapFragment();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _map ??= new GoogleMap();
            _view = new MapView(container?.Context ?? Context, StandIn.Device.PlayServices ? _map : null);
            StandIn.Device.Post(DeliverPending);
            return _view;
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            _pending.Add(callback);
            if (_view != null)
                StandIn.Device.Post(DeliverPending);
        }

        private void DeliverPending()
        {
            if (_view?.Map == null || _pending.Count == 0)
                return;
            var callbacks = _pending.ToArray();
            _pending.Clear();
            foreach (var callback in callbacks)
                callback.OnMapReady(_view.Map);
        }
    }

    /// <summary>The view that draws a map; on the stand-in's screen a line with the map's camera, style and markers.</summary>
    public class MapView : Android.Widget.FrameLayout
    {
        internal MapView(Context context, GoogleMap map) : base(context)
        {
            Map = map;
        }

        /// <summary>Null without Play services.</summary>
        internal GoogleMap Map { get; }

        internal string Describe() => Map == null ? "Google Play services missing: no map" : Map.Describe();
    }
}
