// Stand-in of the device: Android.Net.Uri.

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;
        private Uri(string value) { _value = value; }
        /// <summary>
        /// A null string gives a Uri whose ToString is null here; Android's Uri.parse throws
        /// NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => _value;
    }
}
