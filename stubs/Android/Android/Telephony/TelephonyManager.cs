// Stand-in of the device: Android.Telephony.TelephonyManager (the mobile network the phone is on).
namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        internal static readonly TelephonyManager Device = new TelephonyManager();

        /// <summary>The stand-in's mobile operator; empty while the network is off (not registered), as in airplane mode.</summary>
        internal const string OperatorName = "StandIn";

        private TelephonyManager()
        {
        }

        public string NetworkOperatorName => StandIn.Device.NetworkOn ? OperatorName : string.Empty;
    }
}
