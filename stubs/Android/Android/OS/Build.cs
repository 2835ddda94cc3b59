// Stand-in of the device: Build, the phone's OS version (from StandIn.Device.SdkInt).
namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "Pilot stand-in phone";
        public static string Device => "standin";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandIn.Device.SdkInt;
            /// <summary>
            /// SdkInt 21 gives "5.1" and 35 gives "14" here, where such phones report "5.0" and
            /// "15".
            /// </summary>
            public static string Release => ((int)SdkInt) switch
            {
                >= 34 => "14",
                33 => "13",
                32 => "12L",
                31 => "12",
                30 => "11",
                29 => "10",
                28 => "9",
                27 => "8.1",
                26 => "8.0",
                25 => "7.1",
                24 => "7.0",
                23 => "6.0",
                _ => "5.1",
            };
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }
}
